/*
 * An expression with a known type that emits IL pushing its value.
 */
using System;
using System.Reflection.Emit;

namespace Dalrazo.Rf.Objetos.Bd.Expresiones
{
	interface IExpresion
	{
		Type Tipo { get; }
		void Obtener(ILGenerator p_codigo);
	}
}
