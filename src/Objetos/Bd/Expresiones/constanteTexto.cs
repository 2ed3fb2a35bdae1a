/*
 * A string literal expression that emits Ldstr with its fixed value, so its type is always string.
 */
using System;
using System.Reflection.Emit;

namespace Dalrazo.Rf.Objetos.Bd.Expresiones
{
	class ConstanteTexto:IExpresion
	{
		string valor;
		
		public Type Tipo { get { return typeof(string); } }

		public ConstanteTexto(string p_valor)
		{
			valor=p_valor;
		}
		
		public void Obtener(ILGenerator p_codigo)
		{
			p_codigo.Emit(OpCodes.Ldstr,valor);
		}
	}
}
