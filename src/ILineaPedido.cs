/*
 * Exposes one order line: its number, article, description, warehouse and location detail, plus
 * pending and prepared quantities with optional second quantities; only the pending quantity is
 * writable.
 */
using Dalrazo.Datos.Entidades;

namespace Dalrazo.Rf
{
	/// <summary>Interfaz para exponer una línea de pedido.</summary>
	public interface ILineaPedido
	{
		int Numero { get; }
		Articulo Articulo { get; }
		string Descripcion { get; }
		Cantidad CantidadPendiente { get; set; }
		Cantidad? CantidadPendiente2 { get; }
		Cantidad CantidadPreparada { get; }
		Cantidad? CantidadPreparada2 { get; }
		Almacen Almacen { get; }
		string CodigoArticulo { get; }
		DetalleUbicaciones DetalleUbicaciones { get; }
	}
}
