/*
 * Wraps an IL local variable as an expression. When built from just a type, the local is declared
 * on the first store, so reading it before any store throws InvalidOperationException.
 */
using System;
using System.Reflection.Emit;

namespace Dalrazo.Rf.Objetos.Bd.Expresiones
{
	class Variable:IExpresion,IAsignable
	{
		private LocalBuilder builder;

		public Type Tipo { get; private set; }

		public Variable(Type p_tipo)
		{
			Tipo=p_tipo;
		}
		public Variable(LocalBuilder p_builder)
		{
			builder=p_builder;
			Tipo=p_builder.LocalType;
		}
		public void Obtener(ILGenerator p_codigo)
		{
			if(builder==null)
				throw new InvalidOperationException();
			p_codigo.Emit(OpCodes.Ldloc,builder);
		}
		public void Establecer(IExpresion p_valor,ILGenerator p_codigo)
		{
			if(builder==null)
				builder=p_codigo.DeclareLocal(Tipo);
			p_valor.Obtener(p_codigo);
			p_codigo.Emit(OpCodes.Stloc,builder);
		}
	}
}
