/*
 * Expressions that can emit IL pushing an address, for by-reference use.
 */
using System.Reflection.Emit;

namespace Dalrazo.Rf.Objetos.Bd.Expresiones
{
	interface IDireccionable:IExpresion
	{
		void ObtenerDireccion(ILGenerator p_codigo);
	}
}
