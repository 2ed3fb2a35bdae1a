/*
 * Describes a method by result and parameters, and emits it into a TypeBuilder.
 */
using System;
using System.Reflection.Emit;

namespace Dalrazo.Rf.Objetos.Bd
{
	interface IMetodo
	{
		Type Resultado { get; }
		DefinicionParametroMetodo[] Parametros { get; }
		MethodBuilder Generar(TypeBuilder p_tipo);
	}
}
