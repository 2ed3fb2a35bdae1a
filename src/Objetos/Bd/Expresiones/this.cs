/*
 * Represents argument 0, the instance in instance methods, as an expression; reading it and taking
 * its address both emit Ldarg_0.
 */
using System;
using System.Reflection.Emit;

namespace Dalrazo.Rf.Objetos.Bd.Expresiones
{
	class This:IExpresion,IDireccionable
	{
		public Type Tipo { get; private set; }
	
		public This(Type p_tipo)
		{
			Tipo=p_tipo;
		}
		public void Obtener(ILGenerator p_codigo)
		{
			p_codigo.Emit(OpCodes.Ldarg_0);
		}
		public void ObtenerDireccion(ILGenerator p_codigo)
		{
			p_codigo.Emit(OpCodes.Ldarg_0);
		}
	}
}
