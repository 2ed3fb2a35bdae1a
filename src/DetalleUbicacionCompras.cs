/*
 * Holds one location-and-lot entry of a preparation line, with a fixed available quantity and a
 * mutable picked quantity, each in two units where the second may be null. The reported available
 * quantity adds the picked amount to the stored stock, and the second-unit figure does the same
 * with lifted nullable arithmetic. Clone copies every field, picked amounts included, through the
 * private constructor, so later edits to the clone leave the source untouched.
 */
using System;
using Dalrazo.Datos.Entidades;
using Dalrazo.Datos;

namespace Dalrazo.Rf
{
    public class DetalleUbicacionCompras : IDetalleUbicacion, ICloneable
    {
        readonly Ubicacion ubicacion;
        readonly Lote lote;
        readonly Cantidad disponible;
        Cantidad preparada;
        readonly Cantidad? disponible2;
        Cantidad? preparada2;

        /// <summary>
        /// Picked quantities start at 0 in both units, not null, so CantidadDisponible2 is null
        /// only when disponible2 is null.
        /// </summary>
        public DetalleUbicacionCompras(
            Ubicacion ubicacion,
            Lote lote,
            Cantidad disponible,
            Cantidad? disponible2)
            : this(ubicacion, lote, disponible, 0, disponible2, 0)
        {
        }

        DetalleUbicacionCompras(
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
        /// Example: 10 stored and 3 picked gives 13.
        /// </summary>
        public Cantidad CantidadDisponible { get { return disponible + preparada; } }

        public Cantidad CantidadPreparada
        {
            get { return preparada; }
            set { preparada = value; }
        }

        public Cantidad? CantidadDisponible2 { get { return disponible2 + preparada2; } }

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

        public DetalleUbicacionCompras Clone()
        {
            return new DetalleUbicacionCompras(
                ubicacion,
                lote,
                disponible,
                preparada,
                disponible2,
                preparada2);
        }
    }
}
