/*
 * A list of location details that finds an entry by location and lot, using the == operator of
 * Ubicacion and Lote, and clones itself by cloning every entry into a new list.
 */
using Dalrazo.Collecciones;
using Dalrazo.Datos.Entidades;
using System;

namespace Dalrazo.Rf
{
    public class DetalleUbicaciones : ListaEnlazable<IDetalleUbicacion>, ICloneable
    {
        public IDetalleUbicacion Buscar(Ubicacion ubicacion, Lote lote)
        {
            return Buscar(d => d.Ubicacion == ubicacion && d.Lote == lote);
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        public DetalleUbicaciones Clone()
        {
            var clon = new DetalleUbicaciones();

            foreach (var d in this)
                clon.Add((IDetalleUbicacion)d.Clone());

            return clon;
        }
    }
}
