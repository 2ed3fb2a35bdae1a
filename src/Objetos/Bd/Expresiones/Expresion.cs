using System;
using System.Linq;
using System.Reflection;

namespace Dalrazo.Rf.Objetos.Bd.Expresiones
{
	/// <summary>
	/// Factory of the expressions that generated code is written with.
	/// </summary>
	static class Expresion
	{
		public static This This(Type p_tipo)
		{
			return new This(p_tipo);
		}
		public static ValorCampo Campo(IExpresion p_enlace,Campo p_campo)
		{
			return new ValorCampo(p_enlace,p_campo);
		}
		/// <summary>
		/// A parameter of the generated dynamic method, at its own position.
		/// </summary>
		public static Parametro Parametro(ParameterInfo p_info)
		{
			return Parametro(p_info,p_info.Position);
		}
		/// <summary>
		/// A by-reference parameter takes the type it refers to; out gives Salida, ref Entrada|Salida.
		/// </summary>
		public static Parametro Parametro(ParameterInfo p_info,int p_posicion)
		{
			Type v_tipo=p_info.ParameterType;
			Direccion v_direccion=Direccion.Entrada;
			if(v_tipo.IsByRef)
			{
				v_tipo=v_tipo.GetElementType();
				v_direccion=p_info.IsOut?Direccion.Salida:Direccion.Entrada|Direccion.Salida;
			}
			return new Parametro(p_posicion,p_info.Name,v_tipo,v_direccion,new FachadaICustomAttributeProvider(p_info));
		}
		public static Parametro Parametro(int p_posicion,string p_nombre,Type p_tipo,Direccion p_direccion,IDecorable p_atributos)
		{
			return new Parametro(p_posicion,p_nombre,p_tipo,p_direccion,p_atributos);
		}
		public static ValorPropiedad Propiedad(this IExpresion p_enlace,string p_nombre,Type p_tipo)
		{
			return new ValorPropiedad(p_enlace,p_tipo.GetProperty(p_nombre));
		}
		public static ValorPropiedad Propiedad(string p_nombre,Type p_tipo)
		{
			return new ValorPropiedad(null,p_tipo.GetProperty(p_nombre));
		}
		public static IExpresion Llamada(IExpresion p_receptor,string p_nombre,Type p_tipo,params IExpresion[] p_parametros)
		{
			return new ValorLlamada(p_receptor,p_parametros,p_tipo.GetMethod(p_nombre,p_parametros.Select(p_valor=>p_valor.Tipo).ToArray()));
		}
		public static IExpresion Llamada(string p_nombre,Type p_tipo,params IExpresion[] p_parametros)
		{
			return Llamada(null,p_nombre,p_tipo,p_parametros);
		}
		public static IExpresion Instancia(Type p_tipo,params IExpresion[] p_parametros)
		{
			return new ValorInstancia(()=>p_tipo.GetConstructor(p_parametros.Select(p_valor=>p_valor.Tipo).ToArray()),p_tipo,p_parametros);
		}
		/// <summary>
		/// The constructor's builder is read when the code is emitted, once its type has defined it.
		/// </summary>
		public static IExpresion Instancia(Constructor p_constructor,params IExpresion[] p_parametros)
		{
			return new ValorInstancia(()=>p_constructor.builder,p_constructor.Resultado,p_parametros);
		}
		public static IExpresion Texto(string p_valor)
		{
			return new ConstanteTexto(p_valor);
		}
		public static IExpresion Entero(int p_valor)
		{
			return new ConstanteEntero(p_valor);
		}
		public static IExpresion Nulo
		{
			get { return new ConstanteNula(); }
		}
		public static IExpresion Igual(IExpresion p_una,IExpresion p_otra)
		{
			return new Comparacion(p_una,p_otra);
		}
		public static IExpresion No(IExpresion p_valor)
		{
			return new Comparacion(p_valor,new ConstanteEntero(0));
		}
		public static IExpresion Array<T>(params IExpresion[] p_elementos)
		{
			return new ValorArray(typeof(T),p_elementos);
		}
		/// <summary>
		/// A value as object: value types are boxed, references pass as they are.
		/// </summary>
		public static IExpresion ComoReferencia(IExpresion p_valor)
		{
			return p_valor.Tipo.IsValueType?new ValorBoxing(p_valor):p_valor;
		}
		public static IExpresion ComoValorNet(IExpresion p_valorBd,IDescriptorTipo p_descriptor)
		{
			return p_descriptor.ComoValorNet(p_valorBd);
		}
	}
}
