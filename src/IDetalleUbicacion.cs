using System;
using Dalrazo.Datos.Entidades;

namespace Dalrazo.Rf
{
	/// <summary>Interfaz para exponer una línea del detalle de ubicaciones.</summary>
	public interface IDetalleUbicacion:ICloneable
	{
		Ubicacion Ubicacion { get; }
		Lote Lote { get; }
		Cantidad CantidadDisponible { get; }
		/// <summary>
		/// Picked quantity, settable as picking proceeds at this location and lot.
		/// </summary>
		Cantidad CantidadPreparada { get; set; }
		/// <summary>
		/// Optional second unit; null when the line has none.
		/// </summary>
		Cantidad? CantidadDisponible2 { get; }
		Cantidad? CantidadPreparada2 { get; set; }
		string CodigoUbicacion { get; }
		string CodigoLote { get; }
	}
}
