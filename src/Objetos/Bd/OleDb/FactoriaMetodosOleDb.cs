/*
 * Builds delegate implementations at runtime that run database commands through IDbCommand,
 * working from a delegate type's Invoke signature. The first delegate parameter is always the
 * transaction. Every later parameter becomes a command parameter, converted by the IDescriptorTipo
 * registered for its type. When the return type is IEnumerable<T>, the code emits an item type and
 * an enumerator type into a new collectible assembly, and the returned delegate only builds that
 * enumerator; the command runs on the first MoveNext. Other return types get a method that runs a
 * stored procedure with ExecuteNonQuery and copies output and return values back. Calls, rows and
 * results are written to Trace.
 */
using static Dalrazo.Rf.Objetos.Funcion;
using Dalrazo.Rf.Objetos.Bd.Expresiones;
using Dalrazo.Rf.Objetos.Bd.Sentencias;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

namespace Dalrazo.Rf.Objetos.Bd.OleDb {
	/// <summary>
	/// Stateless static factory. Each call to the returned closures emits new types, so no
	/// generated code is shared between delegate types or between calls.
	/// </summary>
	internal static class FactoriaMetodosOleDb {
		/// <summary>
		/// Returns a closure that captures the type-descriptor map. Callers can then ask for
		/// implementations by delegate type and Config without passing the map again.
		/// </summary>
		public static Func<Type, Config, Delegate> CrearFactoria(IDictionary<Type, IDescriptorTipo> p_tipos, string p_tipoConexion)
			=> (p_tipoDelegado, p_config) => Crear(p_tipos, p_tipoDelegado, p_config, p_tipoConexion);

		private static Delegate Crear(IDictionary<Type, IDescriptorTipo> p_tipos, Type p_tipoDelegado, Config p_config, string p_tipoConexion) {
			// The delegate's Invoke method supplies the signature to implement: its return type
			// picks the query shape, and its parameters become the command arguments.
			MethodInfo v_especificacionMetodo = p_tipoDelegado.GetMethod("Invoke");

			// A NombreAttribute on the delegate type overrides the procedure name. SingleOrDefault
			// throws InvalidOperationException if more than one such attribute is found.
			var v_atributoNombre = (NombreAttribute)p_tipoDelegado.GetCustomAttributes(typeof(NombreAttribute), false).SingleOrDefault();
			// For example, a delegate type named ObtenerClientes with no attribute runs the
			// procedure "ObtenerClientes". With the attribute, its Nombre value is used.
			var v_nombreFuncion = v_atributoNombre == null ? p_tipoDelegado.Name : v_atributoNombre.Nombre;

			Type v_tipoResultado = v_especificacionMetodo.ReturnType;
			ParameterInfo[] v_parametros = v_especificacionMetodo.GetParameters();
			MetodoDinamico v_metodoDinamico;

			// Only a return type whose generic definition is exactly IEnumerable<> takes the
			// row-reading path. Any other return type, including void, List<T> or IList<T>, goes
			// to the non-query path.
			if (v_tipoResultado.IsGenericType && v_tipoResultado.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				v_metodoDinamico = CrearMetodoEnumerable(p_tipos, v_nombreFuncion, p_tipoDelegado, v_especificacionMetodo, v_tipoResultado, v_parametros, p_config);
			else v_metodoDinamico = CrearMetodoNonQuery(p_tipos, v_nombreFuncion, v_especificacionMetodo, v_parametros, p_config);

			// GenerarDelegado binds the emitted method to the requested delegate type. The caller
			// receives a Delegate that it can cast to that type.
			return v_metodoDinamico.GenerarDelegado(p_tipoDelegado);
		}

		/// <summary>
		/// Variant for SQL text. The extra p_sql delegate is not executed. Its method's parameter
		/// names become the command parameter names in MoveNextSql.
		/// </summary>
		public static Func<Delegate, Type, Config, Delegate> CrearFactoriaSql(IDictionary<Type, IDescriptorTipo> p_tipos, string p_tipoConexion)
			=> (p_sql, p_tipoDelegado, p_config) => CrearSql(p_tipos, p_sql, p_tipoDelegado, p_config, p_tipoConexion);

		/// <summary>
		/// Same dispatch as Crear, except that no NombreAttribute is read. The function name used
		/// for traces is derived from the delegate type name later.
		/// </summary>
		private static Delegate CrearSql(IDictionary<Type, IDescriptorTipo> p_tipos, Delegate p_sql, Type p_tipoDelegado, Config p_config, string p_tipoConexion) {
			MethodInfo v_especificacionMetodo = p_tipoDelegado.GetMethod("Invoke");

			Type v_tipoResultado = v_especificacionMetodo.ReturnType;
			ParameterInfo[] v_parametros = v_especificacionMetodo.GetParameters();
			MetodoDinamico v_metodoDinamico;

			if (v_tipoResultado.IsGenericType && v_tipoResultado.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				v_metodoDinamico = CrearMetodoEnumerableSql(p_tipos, p_sql, p_tipoDelegado, v_especificacionMetodo, v_tipoResultado, v_parametros, p_config);
			else throw new NotImplementedException();

			return v_metodoDinamico.GenerarDelegado(p_tipoDelegado);
		}

		/// <summary>
		/// ref and out parameters have ByRef types (T&amp;). The element type is used so that one
		/// descriptor keyed by T serves plain, ref and out parameters alike.
		/// </summary>
		private static IDescriptorTipo ObtenerDescriptor(IDictionary<Type, IDescriptorTipo> p_tipos, Type p_tipo){
			var v_tipo = p_tipo.IsByRef ? p_tipo.GetElementType() : p_tipo;
			// No fallback exists: a type with no entry in p_tipos makes the indexer throw.
			// Emission stops at the first undescribed parameter or property type.
			return p_tipos[v_tipo];
		}

		/// <summary>
		/// Emits the types for a stored-procedure query and returns the method that builds the
		/// enumerator. The delegate signature must have the transaction as its first parameter.
		/// </summary>
		private static MetodoDinamico CrearMetodoEnumerable(IDictionary<Type, IDescriptorTipo> p_tipos, string p_nombreFuncion, Type p_tipoDelegado,
			MethodInfo p_especificacionMetodo, Type p_tipoResultado, ParameterInfo[] p_parametros, Config p_config
		){
			// Each call creates its own assembly named after the delegate type. RunAndCollect lets
			// the runtime unload it once nothing references the generated types.
			var v_ensamblado = new Ensamblado(p_tipoDelegado.Name + "_Ensamblado", AssemblyBuilderAccess.RunAndCollect);
			var v_modulo = v_ensamblado.DefinirModulo(p_tipoDelegado.Name + "_Modulo");

			// Assigned only inside the innermost callback, which receives the finished enumerator
			// type. The method returns whatever that callback left here.
			MetodoDinamico v_metodoDinamico = null;

			// The callbacks are nested: the item type goes to CrearTipoEnumerador, and its
			// callback receives the enumerator type and builds the delegate body around that
			// type's constructor.
			CrearTipoElemento(v_modulo, p_tipoDelegado, p_tipoResultado, p_config, p_tipoElemento => CrearTipoEnumerador(p_tipos, v_modulo, p_nombreFuncion, p_tipoDelegado, p_parametros, p_tipoResultado, p_tipoElemento, p_config, p_tipoEnumerador => {
				var v_transaccion = new ParametroTransaccion();

				// DefaultIfEmpty on an empty sequence yields just the transaction placeholder, and
				// the remaining Invoke parameters follow it. For (IDbTransaction t, int a, string
				// b), the arguments are [transaction, a, b], which matches the enumerator
				// constructor's parameter list.
				IParametro[] v_parametros = Enumerable.Empty<IParametro>().DefaultIfEmpty(v_transaccion).Concat(p_especificacionMetodo
					.GetParameters()
					.Skip(1)
					.Select(p_info => Expresion.Parametro(p_info))
					.Cast<IParametro>()
				).ToArray();

				// The generated delegate body does no database work. It only constructs the
				// enumerator with every argument, so the procedure runs when enumeration starts,
				// and again for each new enumeration.
				v_metodoDinamico = new MetodoDinamico(p_especificacionMetodo, p_this => Sentencia.Return(
					Expresion.Instancia(p_tipoEnumerador, v_parametros)
				));
			}));

			// Generar finalises the assembly. The MetodoDinamico captured above refers to types
			// defined in it.
			v_ensamblado.Generar();
			return v_metodoDinamico;
		}

		/// <summary>
		/// Emits one sealed class that is both the enumerable and its enumerator. It holds the call
		/// arguments, the state flag, the current element and the live command and reader.
		/// </summary>
		private static void CrearTipoEnumerador(IDictionary<Type, IDescriptorTipo> p_tipos, Modulo p_modulo, string p_nombreFuncion, Type p_tipoDelegado, ParameterInfo[] p_parametros, Type p_tipoResultado, Type p_tipoElemento, Config p_config, Action<Type> p_callback){
			Type v_tipoEnumeradorUniversal = typeof(IEnumerator<>).MakeGenericType(p_tipoResultado.GetGenericArguments());
			Type v_tipoEnumerableUniversal = typeof(IEnumerable<>).MakeGenericType(p_tipoResultado.GetGenericArguments());
			Type[] v_interfaces = new []{ v_tipoEnumeradorUniversal, typeof(System.Collections.IEnumerator), v_tipoEnumerableUniversal, typeof(System.Collections.IEnumerable), typeof(IDisposable)};

			Tipo v_enumerador = p_modulo.DefinirTipo(p_tipoDelegado.Name + "_Enumerador", TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass,
				typeof(object), v_interfaces, p_callback);

			// One private field per delegate parameter, named after it with a trailing underscore.
			// Field 0 is always the transaction, and the others follow in declaration order.
			Campo[] v_campos = (
				from p_parametro in p_parametros
				select v_enumerador.DefinirCampo(p_parametro.Name + "_", p_parametro.ParameterType, FieldAttributes.Private)
			).ToArray();

			// The state is 0 until the first MoveNext has opened the reader, and 1 afterwards.
			// MoveNext branches on this value.
			Campo v_estado = v_enumerador.DefinirCampo("estado_", typeof(int), FieldAttributes.Private);

			Type v_tipoResultadoElemento = p_tipoResultado.GetGenericArguments()[0];
			// Holds the element built from the most recent row. It is null before the first
			// successful MoveNext.
			Campo v_current = v_enumerador.DefinirCampo("current_", v_tipoResultadoElemento, FieldAttributes.Private);

			// The command and reader are stored in fields because they must live across MoveNext
			// calls, and Dispose must release them.
			Campo v_comando = v_enumerador.DefinirCampo("command_", typeof(IDbCommand), FieldAttributes.Private);
			Campo v_dataReader = v_enumerador.DefinirCampo("dataReader_", typeof(IDataReader), FieldAttributes.Private);

			// Parameter positions are shifted by one because argument 0 of an instance constructor
			// is this. Delegate parameter 0 (the transaction) is loaded from argument 1.
			Constructor v_constructor = new Constructor(
				MethodAttributes.Public | MethodAttributes.HideBySig, CallingConventions.Standard, v_enumerador.builder,
				p_parametros.Select(p_parametro => p_parametro.ParameterType).ToArray(), p_this =>
					Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(
						Sentencia.Nop(),
						p_parametros.Zip(v_campos, (p_parametro, p_campo) => Sentencia.Asignacion(
							Expresion.Campo(p_this, p_campo),
							Expresion.Parametro(p_parametro, p_parametro.Position + 1)
						))),
						Sentencia.Asignacion(Expresion.Campo(p_this, v_estado), Expresion.Entero(0))),
						Sentencia.Asignacion(Expresion.Campo(p_this, v_current), Expresion.Nulo)),
						Sentencia.Asignacion(Expresion.Campo(p_this, v_comando), Expresion.Nulo)),
						Sentencia.Asignacion(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo)),
						Sentencia.Return())
			);
			v_enumerador.Insertar(v_constructor);

			// Non-generic IEnumerator.Current, implemented explicitly. It is private and overrides
			// the interface getter, and it returns the same current_ field as object.
			v_enumerador.Insertar(new Propiedad("Current", System.Reflection.PropertyAttributes.None,
				new Metodo("get_Current",
					MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.NewSlot | MethodAttributes.Virtual, typeof(object),
					DefinicionParametroMetodo.ParametrosVacios, p_this => Sentencia.Return(Expresion.Campo(p_this, v_current))
				).Sobrecarga(typeof(System.Collections.IEnumerator).GetProperty("Current").GetGetMethod())
			));

			// Reset always throws NotSupportedException. Calling GetEnumerator again is the only
			// way to restart, and it runs the procedure again.
			v_enumerador.Insertar(new Metodo("Reset",
				MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Virtual | MethodAttributes.Final, typeof(void),
				DefinicionParametroMetodo.ParametrosVacios, p_this => 
					Sentencia.Luego(Sentencia.Throw(Expresion.Instancia(typeof(NotSupportedException))), Sentencia.Return())
			));

			// Generic IEnumerator<T>.Current, also explicit. It reads the same field as the
			// non-generic getter, so both always agree.
			v_enumerador.Insertar(new Propiedad("Current", System.Reflection.PropertyAttributes.None,
				new Metodo("get_Current",
					MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.NewSlot | MethodAttributes.Virtual, v_tipoResultadoElemento,
					DefinicionParametroMetodo.ParametrosVacios, p_this => Sentencia.Return(Expresion.Campo(p_this, v_current))
				).Sobrecarga(v_tipoEnumeradorUniversal.GetProperty("Current").GetGetMethod())
			));

			// MoveNext holds all the database logic and is emitted separately. It receives every
			// field it reads or writes.
			CrearMetodo__IEnumerator_MoveNext(p_tipos, p_nombreFuncion, p_tipoResultado, p_parametros, p_tipoElemento, v_enumerador, v_campos, v_estado, v_current, v_comando, v_dataReader, p_config);

			// The non-generic IEnumerable.GetEnumerator always throws NotSupportedException. Only
			// the generic GetEnumerator returns a usable enumerator.
			v_enumerador.Insertar(new Metodo("GetEnumerator",
				MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Virtual | MethodAttributes.Final, typeof(IEnumerator),
				DefinicionParametroMetodo.ParametrosVacios, p_this =>
					Sentencia.Luego(Sentencia.Throw(Expresion.Instancia(typeof(NotSupportedException))), Sentencia.Return())
			));

			// Builds a new instance from the stored argument fields, so each enumeration starts
			// with state 0 and null command and reader. The original instance's cursor is never
			// shared.
			v_enumerador.Insertar(new Metodo("GetEnumerator",
				MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Virtual | MethodAttributes.Final, v_tipoEnumeradorUniversal,
				DefinicionParametroMetodo.ParametrosVacios, p_this => Sentencia.Return(
					Expresion.Instancia(v_constructor, v_campos.Select(p_campo => Expresion.Campo(p_this, p_campo)).ToArray())
				)
			).Sobrecarga(v_tipoEnumerableUniversal.GetMethod("GetEnumerator")));

			// Disposes the reader before the command, and nulls each field after disposing it, so
			// a second Dispose skips both. The "<<< name()" trace line is written on every call,
			// including repeated ones.
			v_enumerador.Insertar(new Metodo("Dispose",
				MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Virtual | MethodAttributes.Final, typeof(void),
				DefinicionParametroMetodo.ParametrosVacios,
				p_this => Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(
					Sentencia.Si(Expresion.No(Expresion.Igual(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo)),
						Sentencia.Luego(
							Sentencia.Llamada(Expresion.Campo(p_this, v_dataReader), "Dispose", typeof(IDisposable)),
							Sentencia.Asignacion(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo)
						)
					),
					Sentencia.Si(Expresion.No(Expresion.Igual(Expresion.Campo(p_this, v_comando), Expresion.Nulo)),
						Sentencia.Luego(
							Sentencia.Llamada(Expresion.Campo(p_this, v_comando), "Dispose", typeof(IDisposable)),
							Sentencia.Asignacion(Expresion.Campo(p_this, v_comando), Expresion.Nulo)
						)
					)),
					Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("<<< {0}()", p_nombreFuncion)))),
					Sentencia.Return()
				)
			));
		}

		/// <summary>
		/// Emits MoveNext for the stored-procedure enumerator. The first call prepares and executes
		/// the command; later calls reuse the stored reader. Every successful call converts one row
		/// into a new item instance.
		/// </summary>
		private static void CrearMetodo__IEnumerator_MoveNext(IDictionary<Type, IDescriptorTipo> p_tipos, string p_nombreFuncion, Type p_tipoResultado, ParameterInfo[] p_parametros, Type p_tipoElemento,
			Tipo p_enumerador, Campo[] p_campos, Campo p_estado, Campo p_current, Campo p_comando, Campo p_dataReader, Config p_config
		){
			Variable v_comando = new Variable(typeof(IDbCommand));
			Variable v_transaccion = new Variable(typeof(IDbTransaction));
			Variable v_coleccionParametros = new Variable(typeof(IDataParameterCollection));
			Variable v_crono = new Variable(typeof(Stopwatch));
			// Columns are read by position in the order of T's GetProperties. The procedure's
			// result columns must therefore come in the same order as the properties, and the item
			// constructor takes them in that order.
			PropertyInfo[] v_propiedades = p_tipoResultado.GetGenericArguments()
				.SelectMany(p_interfazElemento => p_interfazElemento.GetProperties())
				.ToArray();

			Variable v_dataReader = new Variable(typeof(IDataReader));

			// Skip(1) on both sides drops the transaction, pairing each remaining delegate
			// parameter with its field. Each pair gets a local for its IDataParameter and its type
			// descriptor.
			var v_parametros = p_parametros.Skip(1).Zip(p_campos.Skip(1), (p_parametro, p_campo) => new {
				Parametro = p_parametro,
				Campo = p_campo,
				ParametroBd = new Variable(typeof(IDataParameter)),
				Descriptor = ObtenerDescriptor(p_tipos, p_parametro.ParameterType)
			}).ToArray();

			// Position p_indice is the reader ordinal for that property. For properties [Id,
			// Nombre], Id is read from column 0 and Nombre from column 1.
			var v_columnas = v_propiedades.Select((p_propiedad, p_indice) => new {
				Descriptor = ObtenerDescriptor(p_tipos, p_propiedad.PropertyType),
				Posicion = p_indice
			}).ToArray();

			// Holds the result of IDataReader.Read. A false value ends enumeration.
			Variable v_resultado = new Variable(typeof(bool));

			p_enumerador.Insertar(new Metodo("MoveNext",
				MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Virtual | MethodAttributes.Final, typeof(bool),
				DefinicionParametroMetodo.ParametrosVacios, p_this =>
			{
				// The command is created from the transaction's connection and joined to the
				// transaction. It runs the procedure named by p_nombreFuncion, with parameters
				// added in declaration order. No ParameterName is set on this path, so binding
				// relies on order.
				ISentencia v_preparacion = Sentencia.LuegoSi(Sentencia.LuegoSi(Sentencia.LuegoSi(
					Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(
						Sentencia.Asignacion(v_transaccion, Expresion.Campo(p_this, p_campos[0])),
						Sentencia.Asignacion(v_comando, Expresion.Llamada(Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)), "CreateCommand", typeof(IDbConnection)))),
						Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Connection", typeof(IDbCommand)), Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)))),
						Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Transaction", typeof(IDbCommand)), v_transaccion)),
						Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandType", typeof(IDbCommand)), Expresion.Entero((int)CommandType.StoredProcedure))),
						Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandText", typeof(IDbCommand)), Expresion.Texto(p_nombreFuncion))),
						Sentencia.Asignacion(v_coleccionParametros, Expresion.Propiedad(v_comando, "Parameters", typeof(IDbCommand)))),
						v_parametros.Select(p_parametro => Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(
							Sentencia.Asignacion(p_parametro.ParametroBd, Expresion.Llamada(v_comando, "CreateParameter", typeof(IDbCommand))),
							Sentencia.Llamada(v_coleccionParametros, "Add", typeof(IList), p_parametro.ParametroBd)),
							p_parametro.Descriptor.InicializacionParametroBd(p_parametro.ParametroBd, p_parametro.Parametro)),
							Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor.ComoValorBd(Expresion.Campo(p_this, p_parametro.Campo)))
						))),
						Sentencia.Asignacion(Expresion.Campo(p_this, p_comando), v_comando)),
					p_parametros.Skip(1).Any(), () =>
					Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string), Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)), Expresion.Texto(string.Format(">>> {0}({1})", p_nombreFuncion, p_parametros.Skip(1).Select((parameterInfo, index) =>
						parameterInfo.IsDefined(typeof(System.Runtime.InteropServices.OutAttribute), false) ? parameterInfo.Name : string.Format(ObtenerDescriptor(p_tipos, parameterInfo.ParameterType).FormatoLiteral, "{" + index + "}")).Aggregate((a, b) => a + ", " + b))),
						Expresion.Array<object>(p_campos.Skip(1).Select(p_campo => Expresion.ComoReferencia(Expresion.Campo(p_this, p_campo))).ToArray())))
					),
					!p_parametros.Skip(1).Any(), () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format(">>> {0}()", p_nombreFuncion)))),
					!p_config.Traza, () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(">>> Sin trazas")));

				// Any failure of ExecuteReader is rethrown as a DalrazoException that carries the
				// message and the function name. The original exception object is not passed on.
				ISentencia v_apertura = Sentencia.LuegoSi(Sentencia.LuegoSi(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(v_preparacion,
					Sentencia.Try(Sentencia.Asignacion(v_dataReader, Expresion.Llamada(v_comando, "ExecuteReader", typeof(IDbCommand))),
						Sentencia.Catch<Exception>(p_excepcion => Sentencia.Throw(Expresion.Instancia(typeof(DalrazoException), Expresion.Propiedad(p_excepcion, "Message", typeof(Exception)), Expresion.Texto(p_nombreFuncion)))))),
					Sentencia.Asignacion(Expresion.Campo(p_this, p_dataReader), v_dataReader)),
					Sentencia.Asignacion(v_crono, Expresion.Llamada("StartNew", typeof(Stopwatch)))),
					p_config.Traza, () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("    {0}", v_propiedades.Select((propertyInfo, index) => propertyInfo.Name).Aggregate((a, b) => a + "\t" + b))))),
					p_config.Traza, () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("    {0}", v_propiedades.Select((propertyInfo, index) => new string('-', propertyInfo.Name.Length)).Aggregate((a, b) => a + "\t" + b)))));

				// On the first call (state 0), the command is opened and the state is set to 1.
				// Later calls reload the local command and reader from the fields, because the
				// emitted row code below reads the local reader.
				ISentencia v_lectura = Sentencia.Luego(Sentencia.Luego(
					Sentencia.Si(Expresion.Igual(Expresion.Campo(p_this, p_estado), Expresion.Entero(0)),
						Sentencia.Luego(v_apertura, Sentencia.Asignacion(Expresion.Campo(p_this, p_estado), Expresion.Entero(1))),
						Sentencia.Luego(Sentencia.Asignacion(v_comando, Expresion.Campo(p_this, p_comando)), Sentencia.Asignacion(v_dataReader, Expresion.Campo(p_this, p_dataReader)))
					),
					Sentencia.Try(Sentencia.Asignacion(v_resultado, Expresion.Llamada(Expresion.Campo(p_this, p_dataReader), "Read", typeof(IDataReader))),
						Sentencia.Catch<Exception>(p_excepcion => Sentencia.Throw(Expresion.Instancia(typeof(DalrazoException), Expresion.Propiedad(p_excepcion, "Message", typeof(Exception)), Expresion.Texto(p_nombreFuncion)))))),
					Sentencia.Si(Expresion.No(v_resultado), Sentencia.Return(Expresion.Entero(0))));

				// With Traza on, each row is traced as tab-separated values taken from the reader
				// by ordinal. The row is then converted column by column through ComoValorNet and
				// passed to the item constructor, and MoveNext returns 1 (true).
				return Sentencia.Luego(Sentencia.Luego(Sentencia.LuegoSi(v_lectura,
					p_config.Traza, () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string), Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)), Expresion.Texto(string.Format("    {0}", v_propiedades.Select((propertyInfo, index) => "{" + index + "}").Aggregate((a, b) => a + "\t" + b))), Expresion.Array<object>(v_propiedades.Select((p_propiedad, p_indice) => Expresion.Llamada(v_dataReader, "get_Item", typeof(IDataRecord), Expresion.Entero(p_indice))).ToArray())))),
					Sentencia.Asignacion(Expresion.Campo(p_this, p_current), Expresion.Instancia(p_tipoElemento,
						v_columnas.Select(p_propiedad => Expresion.ComoValorNet(
							Expresion.Llamada(v_dataReader, "get_Item", typeof(IDataRecord), Expresion.Entero(p_propiedad.Posicion)), p_propiedad.Descriptor
						)).ToArray()
					))),
					Sentencia.Return(Expresion.Entero(1)));
			}));
		}

		/// <summary>
		/// Emits a sealed class that implements the element interfaces. It has one field and one
		/// getter per property, filled only through its constructor, so every instance is read-only
		/// once built.
		/// </summary>
		private static void CrearTipoElemento(Modulo p_modulo, Type p_tipoDelegado, Type p_tipoResultado, Config p_config, Action<Type> p_callback){
			Type[] v_interfaces = p_tipoResultado.GetGenericArguments();
			// Every generic argument of the result type becomes an implemented interface. For
			// IEnumerable<T>, that is just T.
			Tipo v_tipo = p_modulo.DefinirTipo(p_tipoDelegado.Name + "_Item", TypeAttributes.Sealed, typeof(object), v_interfaces, p_callback);

			PropertyInfo[] v_propiedades = v_interfaces
				.SelectMany(p_tipoElemento => p_tipoElemento.GetProperties())
				.ToArray();

			// Field names get a leading underscore, so property Nombre is stored in _Nombre.
			// Fields follow the GetProperties order that MoveNext uses for reader ordinals.
			Campo[] v_campos = v_propiedades
				.Select(p_propiedad => v_tipo.DefinirCampo("_" + p_propiedad.Name, p_propiedad.PropertyType, FieldAttributes.Private))
				.ToArray();

			// Constructor parameter i+1 (after this) is stored into field i. The constructor takes
			// values in property order, so callers must pass the converted columns in that same
			// order.
			v_tipo.Insertar(new Constructor(
				MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.RTSpecialName, CallingConventions.HasThis, v_tipo.builder,
				v_propiedades.Select(p_propiedad => p_propiedad.PropertyType).ToArray(), p_this =>
					Sentencia.Luego(Sentencia.Luego(Sentencia.Nop(),
						v_campos
							.Select((p_campo, p_indice) => new {
								Parametro = Expresion.Parametro(p_indice + 1, p_campo.Nombre, p_campo.Tipo, Direccion.Entrada, null),
								Campo = Expresion.Campo(p_this, p_campo)
							})
							.Select(p_par => Sentencia.Asignacion(p_par.Campo, p_par.Parametro))
					),
					Sentencia.Return())
			));

			// Each getter is public, virtual, final and newslot, and named get_ plus the property
			// name. These attributes let it implement the interface property with the same name
			// and type.
			v_tipo.Insertar(v_propiedades
				.Zip(v_campos, (p_info, p_campo) => new { Nombre = p_info.Name, Campo = p_campo })
				.Select(p_par => new Propiedad(p_par.Nombre, System.Reflection.PropertyAttributes.None,
					new Metodo("get_" + p_par.Nombre,
						MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName, p_par.Campo.Tipo,
						DefinicionParametroMetodo.ParametrosVacios, p_this => Sentencia.Return(Expresion.Campo(p_this, p_par.Campo))
					)
				))
			);
		}

		/// <summary>
		/// SQL-text counterpart of CrearMetodoEnumerable. The delegate must start with the
		/// transaction and then the SQL string; both are stored as enumerator fields 0 and 1.
		/// </summary>
		private static MetodoDinamico CrearMetodoEnumerableSql(IDictionary<Type, IDescriptorTipo> p_tipos, Delegate p_sql, Type p_tipoDelegado,
			MethodInfo p_especificacionMetodo, Type p_tipoResultado, ParameterInfo[] p_parametros, Config p_config
		){
			// Fewer than two parameters is rejected before any assembly is created, because
			// MoveNextSql reads fields 0 and 1 unconditionally.
			if (p_parametros.Length < 2) throw new InvalidOperationException("No puede crearse función si no tiene al menos los parámetros transacción y sql de tipo IDbTransaction y string respectivamente");
			// The trace name is the delegate type name plus "_Sql". For a delegate named Consulta,
			// the traces show ">>> Consulta_Sql(...)".
			string v_nombreFuncion = string.Format("{0}_Sql", p_tipoDelegado.Name);

			var v_ensamblado = new Ensamblado(p_tipoDelegado.Name + "_Ensamblado", AssemblyBuilderAccess.RunAndCollect);
			var v_modulo = v_ensamblado.DefinirModulo(p_tipoDelegado.Name + "_Modulo");

			MetodoDinamico v_metodoDinamico = null;

			// Same callback nesting as the stored-procedure path. The item type is built first,
			// then the enumerator, then the delegate body that constructs it.
			CrearTipoElemento(v_modulo, p_tipoDelegado, p_tipoResultado, p_config, p_tipoElemento => CrearTipoEnumeradorSql(p_tipos, v_modulo, v_nombreFuncion, p_sql, p_tipoDelegado, p_parametros, p_tipoResultado, p_tipoElemento, p_tipoEnumerador => {
				var v_transaccion = new ParametroTransaccion();

				// The arguments again start with the transaction placeholder and then follow the
				// remaining Invoke parameters, including the SQL string at index 1.
				IParametro[] v_parametros = Enumerable.Empty<IParametro>().DefaultIfEmpty(v_transaccion).Concat(p_especificacionMetodo
					.GetParameters()
					.Skip(1)
					.Select(p_info => Expresion.Parametro(p_info))
					.Cast<IParametro>()
				).ToArray();

				v_metodoDinamico = new MetodoDinamico(p_especificacionMetodo, p_this => Sentencia.Return(
					Expresion.Instancia(p_tipoEnumerador, v_parametros)
				));
			}));

			v_ensamblado.Generar();
			return v_metodoDinamico;
		}

		/// <summary>
		/// Emits the same enumerator layout as CrearTipoEnumerador: fields, constructor, Current,
		/// Reset, GetEnumerator and Dispose. Only MoveNext differs; it runs the stored SQL text
		/// instead of a named procedure.
		/// </summary>
		private static void CrearTipoEnumeradorSql(IDictionary<Type, IDescriptorTipo> p_tipos, Modulo p_modulo, string p_nombreFuncion, Delegate p_sql, Type p_tipoDelegado, ParameterInfo[] p_parametros, Type p_tipoResultado, Type p_tipoElemento, Action<Type> p_callback){
			Type v_tipoEnumeradorUniversal = typeof(IEnumerator<>).MakeGenericType(p_tipoResultado.GetGenericArguments());
			Type v_tipoEnumerableUniversal = typeof(IEnumerable<>).MakeGenericType(p_tipoResultado.GetGenericArguments());
			Type[] v_interfaces = new []{ v_tipoEnumeradorUniversal, typeof(System.Collections.IEnumerator), v_tipoEnumerableUniversal, typeof(System.Collections.IEnumerable), typeof(IDisposable)};

			Tipo v_enumerador = p_modulo.DefinirTipo(p_tipoDelegado.Name + "_Enumerador", TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass,
				typeof(object), v_interfaces, p_callback);

			// Field 1 holds the SQL text, because the delegate's second parameter is the SQL
			// string. MoveNextSql reads it from there.
			Campo[] v_campos = (
				from p_parametro in p_parametros
				select v_enumerador.DefinirCampo(p_parametro.Name + "_", p_parametro.ParameterType, FieldAttributes.Private)
			).ToArray();

			Campo v_estado = v_enumerador.DefinirCampo("estado_", typeof(int), FieldAttributes.Private);

			Type v_tipoResultadoElemento = p_tipoResultado.GetGenericArguments()[0];
			Campo v_current = v_enumerador.DefinirCampo("current_", v_tipoResultadoElemento, FieldAttributes.Private);

			Campo v_comando = v_enumerador.DefinirCampo("command_", typeof(IDbCommand), FieldAttributes.Private);
			Campo v_dataReader = v_enumerador.DefinirCampo("dataReader_", typeof(IDataReader), FieldAttributes.Private);

			// As in the stored-procedure enumerator, argument positions are shifted by one past
			// this. The state, current element, command and reader start at 0 and null.
			Constructor v_constructor = new Constructor(
				MethodAttributes.Public | MethodAttributes.HideBySig, CallingConventions.Standard, v_enumerador.builder,
				p_parametros.Select(p_parametro => p_parametro.ParameterType).ToArray(), p_this =>
					Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(
						Sentencia.Nop(),
						p_parametros.Zip(v_campos, (p_parametro, p_campo) => Sentencia.Asignacion(
							Expresion.Campo(p_this, p_campo),
							Expresion.Parametro(p_parametro, p_parametro.Position + 1)
						))),
						Sentencia.Asignacion(Expresion.Campo(p_this, v_estado), Expresion.Entero(0))),
						Sentencia.Asignacion(Expresion.Campo(p_this, v_current), Expresion.Nulo)),
						Sentencia.Asignacion(Expresion.Campo(p_this, v_comando), Expresion.Nulo)),
						Sentencia.Asignacion(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo)),
						Sentencia.Return())
			);
			v_enumerador.Insertar(v_constructor);

			v_enumerador.Insertar(new Propiedad("Current", System.Reflection.PropertyAttributes.None,
				new Metodo("get_Current",
					MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.NewSlot | MethodAttributes.Virtual, typeof(object),
					DefinicionParametroMetodo.ParametrosVacios, p_this => Sentencia.Return(Expresion.Campo(p_this, v_current))
				).Sobrecarga(typeof(System.Collections.IEnumerator).GetProperty("Current").GetGetMethod())
			));

			v_enumerador.Insertar(new Metodo("Reset",
				MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Virtual | MethodAttributes.Final, typeof(void),
				DefinicionParametroMetodo.ParametrosVacios, p_this => 
					Sentencia.Luego(Sentencia.Throw(Expresion.Instancia(typeof(NotSupportedException))), Sentencia.Return())
			));

			v_enumerador.Insertar(new Propiedad("Current", System.Reflection.PropertyAttributes.None,
				new Metodo("get_Current",
					MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.NewSlot | MethodAttributes.Virtual, v_tipoResultadoElemento,
					DefinicionParametroMetodo.ParametrosVacios, p_this => Sentencia.Return(Expresion.Campo(p_this, v_current))
				).Sobrecarga(v_tipoEnumeradorUniversal.GetProperty("Current").GetGetMethod())
			));
			// The p_sql delegate is passed in so that MoveNextSql can take command parameter names
			// from its method's parameters.
			CrearMetodo__IEnumerator_MoveNextSql(p_tipos, p_nombreFuncion, p_tipoResultado, p_parametros, p_sql, p_tipoElemento, v_enumerador, v_campos, v_estado, v_current, v_comando, v_dataReader);

			v_enumerador.Insertar(new Metodo("GetEnumerator",
				MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Virtual | MethodAttributes.Final, typeof(IEnumerator),
				DefinicionParametroMetodo.ParametrosVacios, p_this =>
					Sentencia.Luego(Sentencia.Throw(Expresion.Instancia(typeof(NotSupportedException))), Sentencia.Return())
			));

			// A new instance is built from the stored fields, so each generic enumeration runs the
			// SQL text again from a fresh state.
			v_enumerador.Insertar(new Metodo("GetEnumerator",
				MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Virtual | MethodAttributes.Final, v_tipoEnumeradorUniversal,
				DefinicionParametroMetodo.ParametrosVacios, p_this => Sentencia.Return(
					Expresion.Instancia(v_constructor, v_campos.Select(p_campo => Expresion.Campo(p_this, p_campo)).ToArray())
				)
			).Sobrecarga(v_tipoEnumerableUniversal.GetMethod("GetEnumerator")));

			// Same release order as the stored-procedure enumerator: the reader first, then the
			// command. Each field is nulled after disposal, and the "<<< name()" line is written
			// on every call.
			v_enumerador.Insertar(new Metodo("Dispose",
				MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Virtual | MethodAttributes.Final, typeof(void),
				DefinicionParametroMetodo.ParametrosVacios,
				p_this => Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(
					Sentencia.Si(Expresion.No(Expresion.Igual(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo)),
						Sentencia.Luego(
							Sentencia.Llamada(Expresion.Campo(p_this, v_dataReader), "Dispose", typeof(IDisposable)),
							Sentencia.Asignacion(Expresion.Campo(p_this, v_dataReader), Expresion.Nulo)
						)
					),
					Sentencia.Si(Expresion.No(Expresion.Igual(Expresion.Campo(p_this, v_comando), Expresion.Nulo)),
						Sentencia.Luego(
							Sentencia.Llamada(Expresion.Campo(p_this, v_comando), "Dispose", typeof(IDisposable)),
							Sentencia.Asignacion(Expresion.Campo(p_this, v_comando), Expresion.Nulo)
						)
					)),
					Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("<<< {0}()", p_nombreFuncion)))),
					Sentencia.Return()
				)
			));
		}

		/// <summary>
		/// Emits the SQL-text MoveNext. Unlike the stored-procedure version, reader errors here are
		/// not wrapped in DalrazoException, and the header and row traces are always written.
		/// </summary>
		private static void CrearMetodo__IEnumerator_MoveNextSql(IDictionary<Type, IDescriptorTipo> p_tipos, string p_nombreFuncion, Type p_tipoResultado, ParameterInfo[] p_parametros, Delegate p_sql, Type p_tipoElemento,
			Tipo p_enumerador, Campo[] p_campos, Campo p_estado, Campo p_current, Campo p_comando, Campo p_dataReader
		){
			Variable v_comando = new Variable(typeof(IDbCommand));
			Variable v_transaccion = new Variable(typeof(IDbTransaction));
			// Holds the SQL text loaded from field 1. It becomes CommandText.
			Variable v_sql = new Variable(typeof(string));
			Variable v_coleccionParametros = new Variable(typeof(IDataParameterCollection));
			Variable v_crono = new Variable(typeof(Stopwatch));
			PropertyInfo[] v_propiedades = p_tipoResultado.GetGenericArguments()
				.SelectMany(p_interfazElemento => p_interfazElemento.GetProperties())
				.ToArray();

			Variable v_dataReader = new Variable(typeof(IDataReader));

			// Every parameter after the transaction, starting with the SQL string itself, is
			// paired by position with p_sql's method parameters, which supply the ParameterName.
			// Zip stops at the shorter list, so parameters beyond p_sql's count get no command
			// parameter.
			var v_parametros = p_parametros.Skip(1).Zip(p_campos.Skip(1), (p_parametro, p_campo) => new {
				Parametro = p_parametro,
				Campo = p_campo,
				ParametroBd = new Variable(typeof(IDataParameter)),
				Descriptor = ObtenerDescriptor(p_tipos, p_parametro.ParameterType),
			}).Zip(p_sql.Method.GetParameters(), (p, p_parametroSql) => new {
				p.Parametro,
				Nombre = p_parametroSql.Name,
				p.Campo,
				p.ParametroBd,
				p.Descriptor
			}).ToArray();

			Variable v_resultado = new Variable(typeof(bool));

			p_enumerador.Insertar(new Metodo("MoveNext",
				MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.Virtual | MethodAttributes.Final, typeof(bool),
				DefinicionParametroMetodo.ParametrosVacios, p_this =>
			{
				// Prepares a CommandType.Text command from the transaction's connection. Each
				// parameter is added, named from p_sql, initialised by its descriptor and given
				// its converted field value, and only then is
				// ConvertNamedParametersToPositionalParameters called on the command.
				ISentencia v_apertura = Sentencia.LuegoSi(Sentencia.LuegoSi(
					Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(
						Sentencia.Asignacion(v_transaccion, Expresion.Campo(p_this, p_campos[0])),
						Sentencia.Asignacion(v_sql, Expresion.Campo(p_this, p_campos[1]))),
						Sentencia.Asignacion(v_comando, Expresion.Llamada(Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)), "CreateCommand", typeof(IDbConnection)))),
						Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Connection", typeof(IDbCommand)), Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)))),
						Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Transaction", typeof(IDbCommand)), v_transaccion)),
						Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandType", typeof(IDbCommand)), Expresion.Entero((int)CommandType.Text))),
						Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandText", typeof(IDbCommand)), v_sql)),
						Sentencia.Asignacion(v_coleccionParametros, Expresion.Propiedad(v_comando, "Parameters", typeof(IDbCommand)))),
						v_parametros.Select(p_parametro => Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(
							Sentencia.Asignacion(p_parametro.ParametroBd, Expresion.Llamada(v_comando, "CreateParameter", typeof(IDbCommand))),
							Sentencia.Llamada(v_coleccionParametros, "Add", typeof(IList), p_parametro.ParametroBd)),
							Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "ParameterName", typeof(IDataParameter)), Expresion.Texto(p_parametro.Nombre))),
							p_parametro.Descriptor.InicializacionParametroBd(p_parametro.ParametroBd, p_parametro.Parametro)),
							Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor.ComoValorBd(Expresion.Campo(p_this, p_parametro.Campo)))
						))),
						Sentencia.Llamada("ConvertNamedParametersToPositionalParameters", typeof(OleDbCommandExtensions), v_comando)),
						Sentencia.Asignacion(Expresion.Campo(p_this, p_comando), v_comando)),
					p_parametros.Skip(1).Any(), () =>
					Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string), Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)), Expresion.Texto(string.Format(">>> {0}({1})", p_nombreFuncion, p_parametros.Skip(1).Select((parameterInfo, index) =>
						parameterInfo.IsDefined(typeof(System.Runtime.InteropServices.OutAttribute), false) ? parameterInfo.Name : string.Format(ObtenerDescriptor(p_tipos, parameterInfo.ParameterType).FormatoLiteral, "{" + index + "}")).Aggregate((a, b) => a + ", " + b))),
						Expresion.Array<object>(p_campos.Skip(1).Select(p_campo => Expresion.ComoReferencia(Expresion.Campo(p_this, p_campo))).ToArray())))
					),
					!p_parametros.Skip(1).Any(), () => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format(">>> {0}()", p_nombreFuncion))));

				// On the first call, the prepared command is executed, the reader is stored, the
				// stopwatch starts, and the header traces are written before the state becomes 1.
				// Later calls reload the local command and reader from the fields.
				ISentencia v_lectura = Sentencia.Luego(Sentencia.Luego(
					Sentencia.Si(Expresion.Igual(Expresion.Campo(p_this, p_estado), Expresion.Entero(0)),
						Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(v_apertura,
							Sentencia.Asignacion(v_dataReader, Expresion.Llamada(v_comando, "ExecuteReader", typeof(IDbCommand)))),
							Sentencia.Asignacion(Expresion.Campo(p_this, p_dataReader), v_dataReader)),
							Sentencia.Asignacion(v_crono, Expresion.Llamada("StartNew", typeof(Stopwatch)))),
							Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("    {0}", v_propiedades.Select((propertyInfo, index) => propertyInfo.Name).Aggregate((a, b) => a + "\t" + b))))),
							Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("    {0}", v_propiedades.Select((propertyInfo, index) => new string('-', propertyInfo.Name.Length)).Aggregate((a, b) => a + "\t" + b))))),
							Sentencia.Asignacion(Expresion.Campo(p_this, p_estado), Expresion.Entero(1))),
						Sentencia.Luego(Sentencia.Asignacion(v_comando, Expresion.Campo(p_this, p_comando)), Sentencia.Asignacion(v_dataReader, Expresion.Campo(p_this, p_dataReader)))
					),
					Sentencia.Asignacion(v_resultado, Expresion.Llamada(Expresion.Campo(p_this, p_dataReader), "Read", typeof(IDataReader)))),
					Sentencia.Si(Expresion.No(v_resultado), Sentencia.Return(Expresion.Entero(0))));

				// After each successful Read, the row is always traced. For any element type other
				// than IProxyDataRecord, the columns are converted by position through
				// ComoValorNet and passed to the item constructor, as in the stored-procedure
				// path.
				return Sentencia.Luego(Sentencia.LuegoSi(Sentencia.LuegoSi(
					Sentencia.Luego(v_lectura, Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string), Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)), Expresion.Texto(string.Format("    {0}", v_propiedades.Select((propertyInfo, index) => "{" + index + "}").Aggregate((a, b) => a + "\t" + b))), Expresion.Array<object>(v_propiedades.Select((p_propiedad, p_indice) => Expresion.Llamada(v_dataReader, "get_Item", typeof(IDataRecord), Expresion.Entero(p_indice))).ToArray())))),
					p_tipoResultado != typeof(IEnumerable<IProxyDataRecord>), () =>
					{
						// Descriptors are looked up only on this branch, so
						// IEnumerable<IProxyDataRecord> needs no IDescriptorTipo entries for its
						// property types.
						var v_columnas = v_propiedades.Select((p_propiedad, p_indice) => new {
							Descriptor = ObtenerDescriptor(p_tipos, p_propiedad.PropertyType),
							Posicion = p_indice
						}).ToArray();

						return Sentencia.Asignacion(Expresion.Campo(p_this, p_current), Expresion.Instancia(p_tipoElemento,
							v_columnas.Select(p_propiedad => Expresion.ComoValorNet(
								Expresion.Llamada(v_dataReader, "get_Item", typeof(IDataRecord), Expresion.Entero(p_propiedad.Posicion)), p_propiedad.Descriptor
							)).ToArray()
						));
					}),
					p_tipoResultado == typeof(IEnumerable<IProxyDataRecord>), () =>
					Sentencia.Asignacion(Expresion.Campo(p_this, p_current), Expresion.Instancia(p_tipoElemento, v_dataReader))),
					Sentencia.Return(Expresion.Entero(1)));
			}));
		}

		/// <summary>
		/// Emits a method that runs a stored procedure with ExecuteNonQuery. It returns the
		/// procedure's return value converted by its descriptor, or nothing for void delegates, and
		/// writes output and in/out values back into the delegate's ref and out parameters.
		/// </summary>
		private static MetodoDinamico CrearMetodoNonQuery(IDictionary<Type, IDescriptorTipo> p_tipos, string p_nombreFuncion,
			MethodInfo p_metodo, ParameterInfo[] p_parametros, Config p_config
		){
			Type v_tipoResultado = p_metodo.ReturnType;

			var v_transaccion = new ParametroTransaccion();

			// Skip(1) drops the transaction. Each remaining parameter gets a local for its
			// IDataParameter and its descriptor, in declaration order.
			var v_parametros = p_parametros.Skip(1).Select(p_parametro => new {
				Parametro = Expresion.Parametro(p_parametro),
				ParametroBd = new Variable(typeof(IDataParameter)),
				Descriptor = ObtenerDescriptor(p_tipos, p_parametro.ParameterType)
			}).ToArray();

			// Output and in/out parameters are the ones copied back after execution and traced
			// with their final values.
			var v_parametrosDeSalida = v_parametros.Where(p_parametro => p_parametro.Parametro.DeSalida || p_parametro.Parametro.DeEntradaSalida).ToArray();
			Variable v_resultado = null;
			IDescriptorTipo v_descriptorResultado = null;
			Variable v_parametroResultado = null;

			// These three locals exist only for non-void methods. Every later use is guarded by
			// the same ReturnType check, so they are never touched when they are null.
			if(!p_metodo.ReturnType.Equals(typeof(void))){
				v_descriptorResultado = ObtenerDescriptor(p_tipos, p_metodo.ReturnType);
				v_resultado = new Variable(p_metodo.ReturnType);
				v_parametroResultado = new Variable(typeof(IDataParameter));
			}

			Variable v_comando = new Variable(typeof(IDbCommand));
			Variable v_coleccionParametros = new Variable(typeof(IDataParameterCollection));
			Variable v_crono = new Variable(typeof(Stopwatch));

			return new MetodoDinamico(p_metodo, p_this =>
			{
				// Entry trace. Pure out parameters show only their name, in/out parameters show
				// "name:=" plus their literal, and inputs show their literal. With FormatoLiteral
				// "{0}", P(t, int a, out int b, ref int c) traces ">>> P({0}, b, c:={2})", with
				// values [a, null, c].
				ISentencia v_trazaEntrada = Sentencia.LuegoSi(Sentencia.LuegoSi(Sentencia.Nop(),
					v_parametros.Any(), () =>
					Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string), Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)),
						Expresion.Texto(string.Format(">>> {0}({1})", p_nombreFuncion, v_parametros.Select((p_parametro, p_indice) => (p_parametro.Parametro.DeSalida || p_parametro.Parametro.DeEntradaSalida) ? p_parametro.Parametro.Nombre + (p_parametro.Parametro.DeEntradaSalida ? ":=" + string.Format(p_parametro.Descriptor.FormatoLiteral, "{" + p_indice + "}") : "") : string.Format(p_parametro.Descriptor.FormatoLiteral, "{" + p_indice + "}")).Aggregate((a, b) => a + ", " + b))),
						Expresion.Array<object>(v_parametros.Select(p_parametro => p_parametro.Parametro.DeEntrada || p_parametro.Parametro.DeEntradaSalida ? p_parametro.Descriptor.ComoValorBd(p_parametro.Parametro) : Expresion.Nulo).ToArray())))
				), !v_parametros.Any(), () =>
					Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format(">>> {0}()", p_nombreFuncion)))
				);

				// The command gets the transaction's connection and transaction, type
				// StoredProcedure and the function name. The return-value parameter is added
				// first, at index 0, ahead of every argument parameter.
				ISentencia v_ejecucion = Sentencia.LuegoSi(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.LuegoSi(
					Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(
						Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Connection", typeof(IDbCommand)), Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction))),
						Sentencia.Asignacion(Expresion.Propiedad(v_comando, "Transaction", typeof(IDbCommand)), v_transaccion)),
						Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandType", typeof(IDbCommand)), Expresion.Entero((int)CommandType.StoredProcedure))),
						Sentencia.Asignacion(Expresion.Propiedad(v_comando, "CommandText", typeof(IDbCommand)), Expresion.Texto(p_nombreFuncion))),
						Sentencia.Asignacion(v_coleccionParametros, Expresion.Propiedad(v_comando, "Parameters", typeof(IDbCommand)))),
					!p_metodo.ReturnType.Equals(typeof(void)), () => Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(
						Sentencia.Asignacion(v_parametroResultado, Expresion.Llamada(v_comando, "CreateParameter", typeof(IDbCommand))),
						Sentencia.Llamada(v_coleccionParametros, "Add", typeof(IList), v_parametroResultado)),
						v_descriptorResultado.InicializacionParametroBd(v_parametroResultado, p_metodo.ReturnParameter)),
						Sentencia.Asignacion(Expresion.Propiedad(v_parametroResultado, "Direction", typeof(IDataParameter)), Expresion.Entero((int)ParameterDirection.ReturnValue)))),
					v_parametros.Select(p_parametro => Sentencia.LuegoSi(
						Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(
							Sentencia.Asignacion(p_parametro.ParametroBd, Expresion.Llamada(v_comando, "CreateParameter", typeof(IDbCommand))),
							Sentencia.Llamada(v_coleccionParametros, "Add", typeof(IList), p_parametro.ParametroBd)),
							Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "ParameterName", typeof(IDataParameter)), Expresion.Texto(p_parametro.Parametro.Nombre))),
							p_parametro.Descriptor.InicializacionParametroBd(p_parametro.ParametroBd, p_parametro.Parametro)),
							Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "Direction", typeof(IDataParameter)), Expresion.Entero((int)ObtenerDireccionParametroBd(p_parametro.Parametro)))),
						p_parametro.Parametro.DeEntrada || p_parametro.Parametro.DeEntradaSalida, () =>
						Sentencia.Asignacion(Expresion.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor.ComoValorBd(p_parametro.Parametro))
					))),
					Sentencia.Try(Sentencia.Llamada(v_comando, "ExecuteNonQuery", typeof(IDbCommand)),
						Sentencia.Catch<Exception>(p_excepcion => Sentencia.Luego(Sentencia.Luego(
							Sentencia.Llamada("WriteLine", typeof(Trace),
								Expresion.Llamada("Format", typeof(string), Expresion.Texto("Error {0} al ejecutar " + p_nombreFuncion + ":\n{1}\n{2}"), Expresion.Llamada(p_excepcion, "GetType", typeof(object)), Expresion.Propiedad(p_excepcion, "Message", typeof(Exception)), Expresion.Propiedad(p_excepcion, "StackTrace", typeof(Exception)))),
							Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Texto(string.Format("!!! {0}()", p_nombreFuncion)))),
							Sentencia.Rethrow())))),
					v_parametrosDeSalida.Select(p_parametro => Sentencia.Asignacion(p_parametro.Parametro, Expresion.ComoValorNet(Expresion.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor)))),
					!p_metodo.ReturnType.Equals(typeof(void)), () => Sentencia.Asignacion(v_resultado, Expresion.ComoValorNet(Expresion.Propiedad(v_parametroResultado, "Value", typeof(IDataParameter)), v_descriptorResultado)));

				// Order of the body: entry trace, start the stopwatch, create the command, execute
				// inside a try, then dispose the command. If execution throws, the command is
				// disposed and nulled before the rethrow. The stopwatch stops before output values
				// and the result are traced.
				return Sentencia.Luego(Sentencia.LuegoSi(Sentencia.LuegoSi(
					Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(v_trazaEntrada,
						Sentencia.Asignacion(v_crono, Expresion.Llamada("StartNew", typeof(Stopwatch)))),
						Sentencia.Asignacion(v_comando, Expresion.Llamada(Expresion.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)), "CreateCommand", typeof(IDbConnection)))),
						Sentencia.Try(Sentencia.Luego(v_ejecucion,
							Sentencia.Catch<Exception>(p_excepcion => Sentencia.Luego(Sentencia.Luego(Sentencia.Llamada(v_comando, "Dispose", typeof(IDisposable)), Sentencia.Asignacion(v_comando, Expresion.Nulo)), Sentencia.Rethrow()))))),
						Sentencia.Llamada(v_comando, "Dispose", typeof(IDisposable))),
						Sentencia.Asignacion(v_comando, Expresion.Nulo)),
						Sentencia.Llamada(v_crono, "Stop", typeof(Stopwatch))),
						v_parametrosDeSalida.Select(p_parametro => Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string), Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)), Expresion.Texto(string.Format("    {0} = {1}", p_parametro.Parametro.Nombre, string.Format(p_parametro.Descriptor.FormatoLiteral, "{0}"))), Expresion.Array<object>(Expresion.ComoReferencia(Expresion.ComoValorNet(Expresion.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor))))))),
					!p_metodo.ReturnType.Equals(typeof(void)), () =>
					Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string), Expresion.Propiedad("InvariantCulture", typeof(CultureInfo)), Expresion.Texto(string.Format("<<< {0}() = {1}   // Tiempo transcurrido: {{1}}", p_nombreFuncion, string.Format(v_descriptorResultado.FormatoLiteral, "{0}"))),
						Expresion.Array<object>(Expresion.ComoReferencia(Expresion.ComoValorNet(Expresion.Propiedad(v_parametroResultado, "Value", typeof(IDataParameter)), v_descriptorResultado)), Expresion.ComoReferencia(Expresion.Propiedad(v_crono, "Elapsed", typeof(Stopwatch))))))),
					p_metodo.ReturnType.Equals(typeof(void)), () =>
					Sentencia.Llamada("WriteLine", typeof(Trace), Expresion.Llamada("Format", typeof(string), Expresion.Texto(string.Format("<<< {0}()   // Tiempo transcurrido: {{0}}", p_nombreFuncion)), Expresion.ComoReferencia(Expresion.Propiedad(v_crono, "Elapsed", typeof(Stopwatch)))))),
					Sentencia.Return(v_resultado));
			});
		}

		/// <summary>
		/// Maps the parameter's Direccion to ADO.NET directions: Entrada to Input, Salida to
		/// Output, and any other value to InputOutput.
		/// </summary>
		private static ParameterDirection ObtenerDireccionParametroBd(IParametro p_parametro){
			switch(p_parametro.Direccion){
			case Direccion.Entrada: return ParameterDirection.Input;
			case Direccion.Salida: return ParameterDirection.Output;
			default: return ParameterDirection.InputOutput;
			}
		}
	}
}
