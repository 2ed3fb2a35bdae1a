/*
 * Models method arguments as IL expressions. Parametro knows its slot, type and direction: Obtener
 * loads the argument, ObtenerDireccion loads an address usable by reference, and Establecer
 * overwrites the referenced value with a store opcode chosen by type. ParametroTransaccion stands
 * for an IDbTransaction argument read from slot 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection.Emit;

namespace Dalrazo.Rf.Objetos.Bd.Expresiones
{
	[Flags]
	enum Direccion
	{
		/// <summary>
		/// Flag values, so Entrada|Salida (3) marks an input-output argument.
		/// </summary>
		Entrada=1,
		Salida=2
	}
	interface IParametro:IExpresion,IDireccionable
	{
		int Posicion { get; }
		string Nombre { get; }
		Direccion Direccion { get; }
		bool DeEntrada { get; }
		bool DeSalida { get; }
		bool DeEntradaSalida { get; }
	}
	class Parametro : IParametro,IAsignable,IDecorable
	{
		/// <summary>
		/// Store opcode per argument type, used by Establecer: primitives use the matching Stind
		/// width, unsigned types share the signed opcode of the same size, string uses Stind_Ref,
		/// and decimal, DateTime and every nullable use Stobj with that type. A type not listed
		/// makes Establecer throw KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<Type, Action<ILGenerator>> copiaValor=new Dictionary<Type,Action<ILGenerator>>
		{
			{typeof(bool),m_codigo=>m_codigo.Emit(OpCodes.Stind_I1)},
			{typeof(short),m_codigo=>m_codigo.Emit(OpCodes.Stind_I2)},
			{typeof(int),m_codigo=>m_codigo.Emit(OpCodes.Stind_I4)},
			{typeof(long),m_codigo=>m_codigo.Emit(OpCodes.Stind_I8)},
			{typeof(double),m_codigo=>m_codigo.Emit(OpCodes.Stind_R8)},
			{typeof(float),m_codigo=>m_codigo.Emit(OpCodes.Stind_R4)},
			{typeof(ushort),m_codigo=>m_codigo.Emit(OpCodes.Stind_I2)},
			{typeof(uint),m_codigo=>m_codigo.Emit(OpCodes.Stind_I4)},
			{typeof(ulong),m_codigo=>m_codigo.Emit(OpCodes.Stind_I8)},
			{typeof(decimal),m_codigo=>m_codigo.Emit(OpCodes.Stobj,typeof(decimal))},
			{typeof(DateTime),m_codigo=>m_codigo.Emit(OpCodes.Stobj,typeof(DateTime))},
			{typeof(string),m_codigo=>m_codigo.Emit(OpCodes.Stind_Ref)},
			{typeof(bool?),m_codigo=>m_codigo.Emit(OpCodes.Stobj,typeof(bool?))},
			{typeof(short?),m_codigo=>m_codigo.Emit(OpCodes.Stobj,typeof(short?))},
			{typeof(int?),m_codigo=>m_codigo.Emit(OpCodes.Stobj,typeof(int?))},
			{typeof(long?),m_codigo=>m_codigo.Emit(OpCodes.Stobj,typeof(long?))},
			{typeof(double?),m_codigo=>m_codigo.Emit(OpCodes.Stobj,typeof(double?))},
			{typeof(float?),m_codigo=>m_codigo.Emit(OpCodes.Stobj,typeof(float?))},
			{typeof(ushort?),m_codigo=>m_codigo.Emit(OpCodes.Stobj,typeof(ushort?))},
			{typeof(uint?),m_codigo=>m_codigo.Emit(OpCodes.Stobj,typeof(uint?))},
			{typeof(ulong?),m_codigo=>m_codigo.Emit(OpCodes.Stobj,typeof(ulong?))},
			{typeof(decimal?),m_codigo=>m_codigo.Emit(OpCodes.Stobj,typeof(decimal?))},
			{typeof(DateTime?),m_codigo=>m_codigo.Emit(OpCodes.Stobj,typeof(DateTime?))}
		};
		/// <summary>
		/// ObtenerAtributo forwards every request to this object.
		/// </summary>
		private IDecorable atributos;

		public int Posicion { get; private set; }
		public string Nombre { get; private set; }
		public Direccion Direccion { get; private set; }
		public Type Tipo { get; private set; }
		/// <summary>
		/// Exact comparisons: a direction of 3 makes DeEntrada and DeSalida false and only
		/// DeEntradaSalida true.
		/// </summary>
		public bool DeEntrada { get { return Direccion==Direccion.Entrada; } }
		public bool DeSalida { get { return Direccion==Direccion.Salida; } }
		public bool DeEntradaSalida { get { return Direccion==(Direccion.Entrada|Direccion.Salida); } }

		public Parametro(int p_posicion,string p_nombre,Type p_tipo,Direccion p_direccion,IDecorable p_atributos)
		{
			Posicion=p_posicion;
			Nombre=p_nombre;
			Tipo=p_tipo;
			Direccion=p_direccion;
			atributos=p_atributos;
		}
		public void Obtener(ILGenerator p_codigo)
		{
			// For a by-reference argument this pushes the address it holds, not the referenced
			// value.
			p_codigo.Emit(OpCodes.Ldarg,Posicion);
		}
		/// <summary>Todo el contenido del parámetro será sustituido por este valor.</summary>
		public void Establecer(IExpresion p_valor,ILGenerator p_codigo)
		{
			// The address goes first because Stind and Stobj pop the value from the top and the
			// address beneath it; an int argument, for example, ends with Stind_I4.
			p_codigo.Emit(OpCodes.Ldarg,Posicion);
			p_valor.Obtener(p_codigo);
			copiaValor[Tipo](p_codigo);
		}
		public T ObtenerAtributo<T>()
		{
			return atributos.ObtenerAtributo<T>();
		}
		/// <summary>Posiciona en el mismo sitio que ha quedado sobre la pila. Sirve de parámetro por referencia</summary>
		public void ObtenerDireccion(ILGenerator p_codigo)
		{
			// An output or input-output argument is passed by reference and already holds an
			// address, so Ldarg gives it directly; an input argument needs Ldarga to take the
			// address of its own slot.
			if(DeSalida||DeEntradaSalida)
				p_codigo.Emit(OpCodes.Ldarg,Posicion);
			else 
				p_codigo.Emit(OpCodes.Ldarga,Posicion);
		}
	}
	/// <summary>
	/// Stands for the transaction argument: only Tipo and Obtener work, every other member throws
	/// NotSupportedException, and slot 0 is loaded whatever the position.
	/// </summary>
	class ParametroTransaccion:IParametro,IDireccionable
	{
		public int Posicion { get { throw new NotSupportedException(); } }
		public string Nombre { get { throw new NotSupportedException(); } }
		public Type Tipo { get { return typeof(IDbTransaction); } }
		public Direccion Direccion { get { throw new NotSupportedException(); } }
		public bool DeEntrada { get { throw new NotSupportedException(); } }
		public bool DeEntradaSalida { get { throw new NotSupportedException(); } }
		public bool DeSalida { get { throw new NotSupportedException(); } }

		public void Obtener(ILGenerator p_codigo)
		{
			p_codigo.Emit(OpCodes.Ldarg,0);
		}
		public void ObtenerDireccion(ILGenerator p_codigo)
		{
			throw new NotSupportedException();
		}
	}
}
