using Dalrazo.Datos.Entidades;

namespace Dalrazo.Rf
{
	/// <summary>Interfaz para exponer un pedido.</summary>
	public interface IPedido
	{
		string Tipo { get; }
		int Numero { get; }
		Transportista Transportista { get; }
		ILineaPedido[] Lineas { get; }
	}
	/// <summary>Interfaz genérica para exponer un pedido.</summary>
	public interface IPedido<TLineaPedido>:IPedido where TLineaPedido:ILineaPedido
	{
		/// <summary>
		/// Hides the base Lineas with the typed array.
		/// </summary>
		new TLineaPedido[] Lineas { get; }
	}
}
