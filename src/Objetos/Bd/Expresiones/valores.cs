using System;
using System.Reflection;
using System.Reflection.Emit;
using Dalrazo.Rf.Objetos.Bd.Sentencias;

namespace Dalrazo.Rf.Objetos.Bd.Expresiones
{
	/// <summary>
	/// A field of the object pushed by enlace: readable, assignable and addressable.
	/// </summary>
	class ValorCampo:IDireccionable,IAsignable
	{
		IExpresion enlace;
		Campo campo;

		public Type Tipo { get { return campo.Tipo; } }

		public ValorCampo(IExpresion p_enlace,Campo p_campo)
		{
			enlace=p_enlace;
			campo=p_campo;
		}
		public void Obtener(ILGenerator p_codigo)
		{
			enlace.Obtener(p_codigo);
			p_codigo.Emit(OpCodes.Ldfld,campo.builder);
		}
		public void ObtenerDireccion(ILGenerator p_codigo)
		{
			enlace.Obtener(p_codigo);
			p_codigo.Emit(OpCodes.Ldflda,campo.builder);
		}
		public void Establecer(IExpresion p_valor,ILGenerator p_codigo)
		{
			enlace.Obtener(p_codigo);
			p_valor.Obtener(p_codigo);
			p_codigo.Emit(OpCodes.Stfld,campo.builder);
		}
	}
	/// <summary>
	/// Calls a method on the receiver, or a static one when the receiver is null; value-type
	/// arguments going to reference parameters are boxed.
	/// </summary>
	class ValorLlamada:IExpresion
	{
		IExpresion receptor;
		IExpresion[] parametros;
		MethodInfo metodo;

		public Type Tipo { get { return metodo.ReturnType; } }

		public ValorLlamada(IExpresion p_receptor,IExpresion[] p_parametros,MethodInfo p_metodo)
		{
			receptor=p_receptor;
			parametros=p_parametros??new IExpresion[0];
			metodo=p_metodo;
		}
		public void Obtener(ILGenerator p_codigo)
		{
			if(receptor!=null)
				receptor.Obtener(p_codigo);
			ParameterInfo[] v_parametros=metodo.GetParameters();
			for(int i=0;i<parametros.Length;i++)
			{
				parametros[i].Obtener(p_codigo);
				if(parametros[i].Tipo.IsValueType&&!v_parametros[i].ParameterType.IsValueType)
					p_codigo.Emit(OpCodes.Box,parametros[i].Tipo);
			}
			p_codigo.Emit(metodo.IsVirtual?OpCodes.Callvirt:OpCodes.Call,metodo);
		}
	}
	/// <summary>
	/// Creates an object with the constructor that p_constructor gives when the code is emitted.
	/// </summary>
	class ValorInstancia:IExpresion
	{
		Func<ConstructorInfo> constructor;
		IExpresion[] parametros;

		public Type Tipo { get; private set; }

		public ValorInstancia(Func<ConstructorInfo> p_constructor,Type p_tipo,IExpresion[] p_parametros)
		{
			constructor=p_constructor;
			Tipo=p_tipo;
			parametros=p_parametros;
		}
		public void Obtener(ILGenerator p_codigo)
		{
			foreach(IExpresion v_parametro in parametros)
				v_parametro.Obtener(p_codigo);
			p_codigo.Emit(OpCodes.Newobj,constructor());
		}
	}
	/// <summary>
	/// Boxes a value; an addressable one is read through its address, which also reads the value
	/// of a by-reference parameter.
	/// </summary>
	class ValorBoxing:IExpresion
	{
		IExpresion valor;

		public Type Tipo { get { return typeof(object); } }

		public ValorBoxing(IExpresion p_valor)
		{
			valor=p_valor;
		}
		public void Obtener(ILGenerator p_codigo)
		{
			IDireccionable v_direccionable=valor as IDireccionable;
			if(v_direccionable!=null)
			{
				v_direccionable.ObtenerDireccion(p_codigo);
				p_codigo.Emit(OpCodes.Ldobj,valor.Tipo);
			}
			else
				valor.Obtener(p_codigo);
			if(valor.Tipo.IsValueType)
				p_codigo.Emit(OpCodes.Box,valor.Tipo);
		}
	}
	/// <summary>
	/// A database value as string: DBNull becomes null, anything else its text.
	/// </summary>
	class ValorBdAString:IExpresion
	{
		IExpresion valor;

		public Type Tipo { get { return typeof(string); } }

		public ValorBdAString(IExpresion p_valor)
		{
			valor=p_valor;
		}
		public void Obtener(ILGenerator p_codigo)
		{
			Label v_noNulo=p_codigo.DefineLabel();
			Label v_fin=p_codigo.DefineLabel();
			valor.Obtener(p_codigo);
			p_codigo.Emit(OpCodes.Dup);
			p_codigo.Emit(OpCodes.Isinst,typeof(DBNull));
			p_codigo.Emit(OpCodes.Brfalse,v_noNulo);
			p_codigo.Emit(OpCodes.Pop);
			p_codigo.Emit(OpCodes.Ldnull);
			p_codigo.Emit(OpCodes.Br,v_fin);
			p_codigo.MarkLabel(v_noNulo);
			p_codigo.Emit(OpCodes.Call,typeof(Convert).GetMethod("ToString",new[]{typeof(object)}));
			p_codigo.MarkLabel(v_fin);
		}
	}
	/// <summary>
	/// A database value as T?: DBNull gives no value, anything else goes through the conversion.
	/// </summary>
	class ValorBdANullable<T>:IExpresion where T:struct
	{
		IExpresion valorBd;
		MethodInfo metodoConversion;

		public Type Tipo { get { return typeof(T?); } }

		public ValorBdANullable(IExpresion p_valorBd,MethodInfo p_metodoConversion)
		{
			valorBd=p_valorBd;
			metodoConversion=p_metodoConversion;
		}
		public void Obtener(ILGenerator p_codigo)
		{
			valorBd.Obtener(p_codigo);
			Sentencia.ConvertirValorBd<T>(valorBd,metodoConversion).Generar(p_codigo);
		}
	}
	/// <summary>
	/// A T? for the database: DBNull.Value when it has no value, the boxed value otherwise.
	/// </summary>
	class ValorNullableABd<T>:IExpresion where T:struct
	{
		IDireccionable valor;

		public Type Tipo { get { return typeof(object); } }

		public ValorNullableABd(IDireccionable p_valor)
		{
			valor=p_valor;
		}
		public void Obtener(ILGenerator p_codigo)
		{
			Label v_conValor=p_codigo.DefineLabel();
			Label v_fin=p_codigo.DefineLabel();
			valor.ObtenerDireccion(p_codigo);
			p_codigo.Emit(OpCodes.Call,typeof(T?).GetProperty("HasValue").GetGetMethod());
			p_codigo.Emit(OpCodes.Brtrue,v_conValor);
			p_codigo.Emit(OpCodes.Ldsfld,typeof(DBNull).GetField("Value"));
			p_codigo.Emit(OpCodes.Br,v_fin);
			p_codigo.MarkLabel(v_conValor);
			valor.ObtenerDireccion(p_codigo);
			p_codigo.Emit(OpCodes.Call,typeof(T?).GetProperty("Value").GetGetMethod());
			p_codigo.Emit(OpCodes.Box,typeof(T));
			p_codigo.MarkLabel(v_fin);
		}
	}
	/// <summary>
	/// The exception caught by a catch block, kept in a local of its own.
	/// </summary>
	class Excepcion:IExpresion
	{
		LocalBuilder builder;

		public Type Tipo { get; private set; }

		public Excepcion(Type p_tipo)
		{
			Tipo=p_tipo;
		}
		/// <summary>
		/// Stores the exception that the catch block leaves on the stack.
		/// </summary>
		public void Inicializar(ILGenerator p_codigo)
		{
			builder=p_codigo.DeclareLocal(Tipo);
			p_codigo.Emit(OpCodes.Stloc,builder);
		}
		public void Obtener(ILGenerator p_codigo)
		{
			p_codigo.Emit(OpCodes.Ldloc,builder);
		}
	}
	class ConstanteEntero:IExpresion
	{
		int valor;

		public Type Tipo { get { return typeof(int); } }

		public ConstanteEntero(int p_valor)
		{
			valor=p_valor;
		}
		public void Obtener(ILGenerator p_codigo)
		{
			p_codigo.Emit(OpCodes.Ldc_I4,valor);
		}
	}
	class ConstanteNula:IExpresion
	{
		public Type Tipo { get { return typeof(object); } }

		public void Obtener(ILGenerator p_codigo)
		{
			p_codigo.Emit(OpCodes.Ldnull);
		}
	}
	/// <summary>
	/// True when both values are the same: equal numbers, or the same reference.
	/// </summary>
	class Comparacion:IExpresion
	{
		IExpresion una;
		IExpresion otra;

		public Type Tipo { get { return typeof(bool); } }

		public Comparacion(IExpresion p_una,IExpresion p_otra)
		{
			una=p_una;
			otra=p_otra;
		}
		public void Obtener(ILGenerator p_codigo)
		{
			una.Obtener(p_codigo);
			otra.Obtener(p_codigo);
			p_codigo.Emit(OpCodes.Ceq);
		}
	}
	/// <summary>
	/// A new array of the given element type filled with the elements in order.
	/// </summary>
	class ValorArray:IExpresion
	{
		Type tipoElemento;
		IExpresion[] elementos;

		public Type Tipo { get { return tipoElemento.MakeArrayType(); } }

		public ValorArray(Type p_tipoElemento,IExpresion[] p_elementos)
		{
			tipoElemento=p_tipoElemento;
			elementos=p_elementos;
		}
		public void Obtener(ILGenerator p_codigo)
		{
			p_codigo.Emit(OpCodes.Ldc_I4,elementos.Length);
			p_codigo.Emit(OpCodes.Newarr,tipoElemento);
			for(int i=0;i<elementos.Length;i++)
			{
				p_codigo.Emit(OpCodes.Dup);
				p_codigo.Emit(OpCodes.Ldc_I4,i);
				elementos[i].Obtener(p_codigo);
				p_codigo.Emit(OpCodes.Stelem,tipoElemento);
			}
		}
	}
}
