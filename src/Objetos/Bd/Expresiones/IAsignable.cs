/*
 * Lets an expression emit IL that stores another expression's value into it.
 */
using System.Reflection.Emit;

namespace Dalrazo.Rf.Objetos.Bd.Expresiones
{
	interface IAsignable
	{
		void Establecer(IExpresion p_valor,ILGenerator p_codigo);
	}
}
