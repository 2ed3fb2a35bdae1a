/*
 * Turns a possibly null string expression into a non-null one: a null value becomes the empty
 * string.
 */
using System;
using System.Reflection.Emit;

namespace Dalrazo.Rf.Objetos.Bd.Expresiones
{
	class ValorStringABd:IExpresion
	{
		IExpresion valor;
		
		public Type Tipo { get { return typeof(string); } }

		public ValorStringABd(IExpresion p_valor)
		{
			valor=p_valor;
		}
		public void Obtener(ILGenerator p_codigo)
		{
			Label m_etiquetaNoNula=p_codigo.DefineLabel();
			valor.Obtener(p_codigo);
			// Brtrue consumes the copy and keeps the original; on null the original is popped and
			// replaced by "".
			p_codigo.Emit(OpCodes.Dup);
			p_codigo.Emit(OpCodes.Brtrue,m_etiquetaNoNula);
			p_codigo.Emit(OpCodes.Pop);
			p_codigo.Emit(OpCodes.Ldstr,"");
			p_codigo.MarkLabel(m_etiquetaNoNula);
		}
	}
}
