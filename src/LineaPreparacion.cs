/*
 * Describes one line of a preparation list: the quantities to pick and already confirmed, fixed at
 * construction, and the picked quantity, which is never stored but summed over the line's location
 * details. Pending quantities are derived from those three, so changing CantidadPreparada on a
 * detail immediately changes this line's pending amount. The second-unit figures follow the same
 * path and may be null.
 */
using Dalrazo.Collecciones;
using Dalrazo.Datos;
using Dalrazo.Datos.Entidades;
using System;
using System.Linq;

namespace Dalrazo.Rf
{
    public class LineaPreparacion : ICloneable
    {
        public int Numero { get; private set; }
        public Articulo Articulo { get; private set; }
        public string Descripcion { get; private set; }
        public string PedTipo { get; private set; }
        public int? NumPedido { get; private set; }
        public int? NumLinPedido { get; private set; }
        public Cantidad Cantidad { get; private set; }
        public Cantidad? Cantidad2 { get; private set; }
        public Cantidad CantidadConfirmada { get; private set; }
        public Cantidad? CantidadConfirmada2 { get; private set; }

        /// <summary>
        /// Sums each detail's picked quantity as decimal; an empty detail list gives 0.
        /// </summary>
        public Cantidad CantidadPreparada => DetalleUbicaciones.Sum(d => (decimal)d.CantidadPreparada);
        
        /// <summary>
        /// Enumerable.Sum over decimal? skips null entries and returns 0, not null, when the list
        /// is empty or every entry is null.
        /// </summary>
        public Cantidad? CantidadPreparada2 => DetalleUbicaciones.Sum(d => (decimal?)d.CantidadPreparada2);

        /// <summary>
        /// Worked example: 10 to pick, 3 confirmed and 4 picked leaves 3 pending.
        /// </summary>
        public Cantidad CantidadPendiente => Cantidad - CantidadConfirmada - CantidadPreparada;

        /// <summary>
        /// Null when Cantidad2 or CantidadConfirmada2 is null; example: 8 to pick, 2 confirmed and
        /// 1 picked leaves 5.
        /// </summary>
        public Cantidad? CantidadPendiente2 => Cantidad2 - CantidadConfirmada2 - CantidadPreparada2;
        
        public string UnidadTipo1 { get; private set; }

        public string UnidadTipo2 { get; private set; }

        public string CodigoArticulo => Articulo.Codigo;

        public Almacen Almacen { get; private set; }

        public DetalleUbicaciones DetalleUbicaciones { get; set; }

        public LineaPreparacion(
            int numero,
            Articulo articulo,
            string descripcion,
            string pedTipo,
            int? numPedido,
            int? numLinPedido,
            Cantidad cantidad,
            Cantidad? cantidad2,
            Cantidad cantidadConfirmada,
            Cantidad? cantidadConfirmada2,
            string unidadTipo1,
            string unidadTipo2,
            Almacen almacen,
            DetalleUbicaciones detalles)
        {
            Numero = numero;
            Articulo = articulo;
            Descripcion = descripcion;
            PedTipo = pedTipo;
            NumPedido = numPedido;
            NumLinPedido = numLinPedido;
            Cantidad = cantidad;
            Cantidad2 = cantidad2;
            CantidadConfirmada = cantidadConfirmada;
            CantidadConfirmada2 = cantidadConfirmada2;
            UnidadTipo1 = unidadTipo1;
            UnidadTipo2 = unidadTipo2;
            Almacen = almacen;
            DetalleUbicaciones = detalles;
        }

        /// <summary>
        /// Clones the detail list as well, so picking against the copy's details does not change
        /// the original's pending quantities.
        /// </summary>
        public object Clone()
        {
            return new LineaPreparacion(Numero, Articulo, Descripcion
                , PedTipo, NumPedido, NumLinPedido
                , Cantidad, Cantidad2
                , CantidadConfirmada, CantidadConfirmada2
                , UnidadTipo1, UnidadTipo2, Almacen, DetalleUbicaciones.Clone()
                );
        }
    }
}
