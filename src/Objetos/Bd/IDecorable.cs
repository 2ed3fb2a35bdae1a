/*
 * Gives access to an associated value looked up by type.
 */
namespace Dalrazo.Rf.Objetos.Bd
{
	interface IDecorable
	{
		T ObtenerAtributo<T>();
	}
}
