/*
 * Reads or writes a property through its getter or setter, first pushing the target expression if
 * there is one; without a target no instance is pushed, as a static accessor needs. Virtual
 * accessors are called with Callvirt, others with Call.
 */
using System;
using System.Reflection.Emit;
using System.Reflection;

namespace Dalrazo.Rf.Objetos.Bd.Expresiones
{
	class ValorPropiedad:IExpresion,IAsignable
	{
		IExpresion enlace;
		PropertyInfo propiedad;
		
		public Type Tipo { get { return propiedad.PropertyType; } }

		public ValorPropiedad(IExpresion p_enlace,PropertyInfo p_propiedad)
		{
			enlace=p_enlace;
			propiedad=p_propiedad;
		}
		public void Obtener(ILGenerator p_codigo)
		{
			if(enlace!=null)
				enlace.Obtener(p_codigo);
			MethodInfo m_metodo=propiedad.GetGetMethod();
			if(m_metodo.IsVirtual)
				p_codigo.Emit(OpCodes.Callvirt,m_metodo);
			else
				p_codigo.Emit(OpCodes.Call,m_metodo);
		}
		public void Establecer(IExpresion p_valor,ILGenerator p_codigo)
		{
			if(enlace!=null)
				enlace.Obtener(p_codigo);
			// The target is pushed before the value because the setter takes the instance first.
			p_valor.Obtener(p_codigo);
			MethodInfo m_metodo=propiedad.GetSetMethod();
			if(m_metodo.IsVirtual)
				p_codigo.Emit(OpCodes.Callvirt,m_metodo);
			else
				p_codigo.Emit(OpCodes.Call,m_metodo);
		}
	}
}
