/*
 * Holds one location-and-lot entry of a preparation line, with a fixed stock quantity and a
 * mutable picked quantity in two units, the second of which may be null. Unlike
 * DetalleUbicacionCompras, the available quantity it reports is stock minus picked, so raising
 * CantidadPreparada lowers CantidadDisponible with no other call. Clone goes through the private
 * constructor to carry the picked amounts into an independent copy.
 */
using System;
using Dalrazo.Datos.Entidades;
using Dalrazo.Datos;

namespace Dalrazo.Rf
{
    public class DetalleUbicacionVentas : IDetalleUbicacion, ICloneable
    {
        readonly Ubicacion ubicacion;
        readonly Lote lote;
        readonly Cantidad disponible;
        Cantidad preparada;
        readonly Cantidad? disponible2;
        Cantidad? preparada2;

        public DetalleUbicacionVentas(
            Ubicacion ubicacion,
            Lote lote,
            Cantidad disponible,
            Cantidad? disponible2)
            : this(ubicacion, lote, disponible, 0, disponible2, 0)
        {
        }

        DetalleUbicacionVentas(
            Ubicacion ubicacion,
            Lote lote,
            Cantidad disponible,
            Cantidad preparada,
            Cantidad? disponible2,
            Cantidad? preparada2)
        {
            this.ubicacion = ubicacion;
            this.lote = lote;
            this.disponible = disponible;
            this.preparada = preparada;
            this.disponible2 = disponible2;
            this.preparada2 = preparada2;
        }

        public Ubicacion Ubicacion { get { return ubicacion; } }

        public Lote Lote { get { return lote; } }

        /// <summary>
        /// Example: 10 in stock and 3 picked gives 7.
        /// </summary>
        public Cantidad CantidadDisponible { get { return disponible - preparada; } }

        public Cantidad CantidadPreparada
        {
            get { return preparada; }
            set { preparada = value; }
        }

        /// <summary>
        /// Null when either disponible2 or preparada2 is null; the public constructor sets
        /// preparada2 to 0, so only a null disponible2 gives null there.
        /// </summary>
        public Cantidad? CantidadDisponible2 { get { return disponible2 - preparada2; } }

        public Cantidad? CantidadPreparada2
        {
            get { return preparada2; }
            set { preparada2 = value; }
        }

        public string CodigoUbicacion { get { return ubicacion.Codigo; } }

        public string CodigoLote { get { return lote.Codigo; } }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public DetalleUbicacionVentas Clone()
        {
            return new DetalleUbicacionVentas(
                ubicacion,
                lote,
                disponible,
                preparada,
                disponible2,
                preparada2);
        }
    }
}
