/*
 * Builds, from a connection and a delegate that turns up to 63 typed arguments into SQL text, a
 * delegate that takes a transaction plus those same arguments and returns a typed result. Creating
 * it builds one inner executor for the connection and configuration, and each call reuses it. On
 * each call the SQL delegate runs first. ResuelveParametros then replaces each named placeholder
 * in its text with an escaped literal, matched to the SQL delegate's parameter of the same name.
 * The finished text and the transaction go to the inner executor. A result type of exactly
 * IEnumerable<IDataRecord> is read through proxy records and unwrapped; every other result type is
 * returned as the executor gives it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;


namespace Dalrazo.Rf.Objetos
{
	public static partial class Funcion
	{
		private partial struct ClaveCache
		{
			public string TipoConexion;
			public Type TipoDelegado;
			public bool Traza;
		}

		public static _Func<IDbTransaction, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TArg9, TArg10,
		                           TArg11,
		                           TArg12, TArg13, TArg14, TArg15, TArg16, TArg17, TArg18, TArg19, TArg20, TArg21,
		                           TArg22, TArg23, TArg24, TArg25, TArg26, TArg27, TArg28, TArg29, TArg30, TArg31,
		                           TArg32, TArg33, TArg34, TArg35, TArg36, TArg37, TArg38, TArg39, TArg40, TArg41,
		                           TArg42, TArg43, TArg44, TArg45, TArg46, TArg47, TArg48, TArg49, TArg50, TArg51,
		                           TArg52, TArg53, TArg54, TArg55, TArg56, TArg57, TArg58, TArg59, TArg60, TArg61,
		                           TArg62, TArg63,
		                           TResultado> CrearSql<TResultado, TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7,
		                                                TArg8, TArg9, TArg10, TArg11, TArg12, TArg13, TArg14, TArg15,
		                                                TArg16, TArg17, TArg18, TArg19, TArg20, TArg21, TArg22, TArg23,
		                                                TArg24, TArg25, TArg26, TArg27, TArg28, TArg29, TArg30, TArg31,
		                                                TArg32, TArg33, TArg34, TArg35, TArg36, TArg37, TArg38, TArg39,
		                                                TArg40, TArg41, TArg42, TArg43, TArg44, TArg45, TArg46, TArg47,
		                                                TArg48, TArg49, TArg50, TArg51, TArg52, TArg53, TArg54, TArg55,
		                                                TArg56, TArg57, TArg58, TArg59, TArg60, TArg61, TArg62, TArg63>(IDbConnection p_conexion,
		                                                _Func<TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7, TArg8, TArg9, TArg10, TArg11, TArg12, TArg13, TArg14,
		                                                      TArg15, TArg16, TArg17, TArg18, TArg19, TArg20, TArg21, TArg22, TArg23, TArg24, TArg25, TArg26, TArg27,
		                                                      TArg28, TArg29, TArg30, TArg31, TArg32, TArg33, TArg34, TArg35, TArg36, TArg37, TArg38, TArg39, TArg40,
		                                                      TArg41, TArg42, TArg43, TArg44, TArg45, TArg46, TArg47, TArg48, TArg49, TArg50, TArg51, TArg52, TArg53,
		                                                      TArg54, TArg55, TArg56, TArg57, TArg58, TArg59, TArg60, TArg61, TArg62, TArg63, string> p_sql,
		                                                Funcion.Config p_config = null)
		{
			Delegate v_delegado;

			// The null check runs when the delegate is created, so a missing connection fails at
			// once rather than on the first query.
			if(p_conexion == null)
				throw new ArgumentNullException("p_conexion");
			
			// A null configuration falls back to the shared default before it is handed to the
			// inner executor.
			p_config = p_config ?? Funcion.Config.Predeterminada;

			// The check is exact type equality, so a result type such as List<IDataRecord> is not
			// caught here and takes the general branch.
			if(typeof(TResultado) == typeof(IEnumerable<IDataRecord>))
			{
				// The inner executor is asked for proxy records rather than IDataRecord, and the
				// returned lambda unwraps them.
				v_delegado = CrearSql<IEnumerable<IProxyDataRecord>>(p_conexion, p_sql, typeof(_Func<IDbTransaction, string, IEnumerable<IProxyDataRecord>>), p_config);
				// The returned lambda closes over p_sql, v_delegado and p_config, so each call
				// reuses the executor built once above.
				return (p_transaccion, p_arg1, p_arg2, p_arg3, p_arg4, p_arg5, p_arg6, p_arg7, p_arg8, p_arg9, p_arg10, p_arg11, p_arg12, p_arg13, p_arg14, p_arg15, p_arg16, p_arg17, p_arg18, p_arg19, p_arg20, p_arg21, p_arg22, p_arg23, p_arg24, p_arg25, p_arg26, p_arg27, p_arg28, p_arg29, p_arg30, p_arg31, p_arg32, p_arg33, p_arg34, p_arg35, p_arg36, p_arg37, p_arg38, p_arg39, p_arg40, p_arg41, p_arg42, p_arg43, p_arg44, p_arg45, p_arg46, p_arg47, p_arg48, p_arg49, p_arg50, p_arg51, p_arg52, p_arg53, p_arg54, p_arg55, p_arg56, p_arg57, p_arg58, p_arg59, p_arg60, p_arg61, p_arg62, p_arg63) =>
				       {
				           // The names of the SQL delegate's own parameters are what placeholders
				           // are matched against, so renaming a lambda parameter breaks any
				           // placeholder that used the old name.
				           ParameterInfo[] v_parametros = p_sql.Method.GetParameters();
				           // Produces the raw SQL text from the call's arguments; the placeholders
				           // it contains are still unresolved at this point.
				           string v_sql = p_sql(p_arg1, p_arg2, p_arg3, p_arg4, p_arg5, p_arg6, p_arg7, p_arg8, p_arg9, p_arg10, p_arg11, p_arg12, p_arg13, p_arg14, p_arg15, p_arg16, p_arg17, p_arg18, p_arg19, p_arg20, p_arg21, p_arg22, p_arg23, p_arg24, p_arg25, p_arg26, p_arg27, p_arg28, p_arg29, p_arg30, p_arg31, p_arg32, p_arg33, p_arg34, p_arg35, p_arg36, p_arg37, p_arg38, p_arg39, p_arg40, p_arg41, p_arg42, p_arg43, p_arg44, p_arg45, p_arg46, p_arg47, p_arg48, p_arg49, p_arg50, p_arg51, p_arg52, p_arg53, p_arg54, p_arg55, p_arg56, p_arg57, p_arg58, p_arg59, p_arg60, p_arg61, p_arg62, p_arg63);
				           // The arguments are passed a second time so each placeholder can take
				           // the value of the parameter with the same name. For example, the value
				           // of p_arg2 goes with the second entry of v_parametros.
				           v_sql = ResuelveParametros(v_sql, v_parametros, p_arg1, p_arg2, p_arg3, p_arg4, p_arg5, p_arg6, p_arg7, p_arg8, p_arg9, p_arg10, p_arg11, p_arg12, p_arg13, p_arg14, p_arg15, p_arg16, p_arg17, p_arg18, p_arg19, p_arg20, p_arg21, p_arg22, p_arg23, p_arg24, p_arg25, p_arg26, p_arg27, p_arg28, p_arg29, p_arg30, p_arg31, p_arg32, p_arg33, p_arg34, p_arg35, p_arg36, p_arg37, p_arg38, p_arg39, p_arg40, p_arg41, p_arg42, p_arg43, p_arg44, p_arg45, p_arg46, p_arg47, p_arg48, p_arg49, p_arg50, p_arg51, p_arg52, p_arg53, p_arg54, p_arg55, p_arg56, p_arg57, p_arg58, p_arg59, p_arg60, p_arg61, p_arg62, p_arg63);
				           _Func<IDbTransaction, string, IEnumerable<IProxyDataRecord>> v_metodo = (_Func<IDbTransaction, string, IEnumerable<IProxyDataRecord>>) v_delegado;
				           // Select is lazy, so DataRecord is read from each proxy only while the
				           // caller enumerates the result.
				           IEnumerable<IDataRecord> v_resultado = v_metodo(p_transaccion, v_sql).Select(p => p.DataRecord);
				           return (TResultado) (object) v_resultado;
				       };
			}
			else
			{
				// For any other result type, the executor is requested with TResultado itself as
				// its return type.
				v_delegado = CrearSql<TResultado>(p_conexion, p_sql, typeof(_Func<IDbTransaction, string, TResultado>), p_config);
				return (p_transaccion, p_arg1, p_arg2, p_arg3, p_arg4, p_arg5, p_arg6, p_arg7, p_arg8, p_arg9, p_arg10, p_arg11, p_arg12, p_arg13, p_arg14, p_arg15, p_arg16, p_arg17, p_arg18, p_arg19, p_arg20, p_arg21, p_arg22, p_arg23, p_arg24, p_arg25, p_arg26, p_arg27, p_arg28, p_arg29, p_arg30, p_arg31, p_arg32, p_arg33, p_arg34, p_arg35, p_arg36, p_arg37, p_arg38, p_arg39, p_arg40, p_arg41, p_arg42, p_arg43, p_arg44, p_arg45, p_arg46, p_arg47, p_arg48, p_arg49, p_arg50, p_arg51, p_arg52, p_arg53, p_arg54, p_arg55, p_arg56, p_arg57, p_arg58, p_arg59, p_arg60, p_arg61, p_arg62, p_arg63) =>
				       {
				           ParameterInfo[] v_parametros = p_sql.Method.GetParameters();
				           string v_sql = p_sql(p_arg1, p_arg2, p_arg3, p_arg4, p_arg5, p_arg6, p_arg7, p_arg8, p_arg9, p_arg10, p_arg11, p_arg12, p_arg13, p_arg14, p_arg15, p_arg16, p_arg17, p_arg18, p_arg19, p_arg20, p_arg21, p_arg22, p_arg23, p_arg24, p_arg25, p_arg26, p_arg27, p_arg28, p_arg29, p_arg30, p_arg31, p_arg32, p_arg33, p_arg34, p_arg35, p_arg36, p_arg37, p_arg38, p_arg39, p_arg40, p_arg41, p_arg42, p_arg43, p_arg44, p_arg45, p_arg46, p_arg47, p_arg48, p_arg49, p_arg50, p_arg51, p_arg52, p_arg53, p_arg54, p_arg55, p_arg56, p_arg57, p_arg58, p_arg59, p_arg60, p_arg61, p_arg62, p_arg63);
				           v_sql = ResuelveParametros(v_sql, v_parametros, p_arg1, p_arg2, p_arg3, p_arg4, p_arg5, p_arg6, p_arg7, p_arg8, p_arg9, p_arg10, p_arg11, p_arg12, p_arg13, p_arg14, p_arg15, p_arg16, p_arg17, p_arg18, p_arg19, p_arg20, p_arg21, p_arg22, p_arg23, p_arg24, p_arg25, p_arg26, p_arg27, p_arg28, p_arg29, p_arg30, p_arg31, p_arg32, p_arg33, p_arg34, p_arg35, p_arg36, p_arg37, p_arg38, p_arg39, p_arg40, p_arg41, p_arg42, p_arg43, p_arg44, p_arg45, p_arg46, p_arg47, p_arg48, p_arg49, p_arg50, p_arg51, p_arg52, p_arg53, p_arg54, p_arg55, p_arg56, p_arg57, p_arg58, p_arg59, p_arg60, p_arg61, p_arg62, p_arg63);
				           _Func<IDbTransaction, string, TResultado> v_metodo = (_Func<IDbTransaction, string, TResultado>) v_delegado;
				           return v_metodo(p_transaccion, v_sql);
				       };
			}
		}

		/// <summary>
		/// p_args holds the argument values in the same order as p_parametros, so an index found
		/// among the parameters also picks the value. Value-type arguments arrive boxed.
		/// </summary>
		private static string ResuelveParametros(string p_sql, ParameterInfo[] p_parametros, params object[] p_args)
		{
			// Each regex match is replaced by the text its callback returns. Group 1 of the match
			// must hold the bare parameter name.
			string v_resultado = parametroNombradoSql.Replace(p_sql, p_coincidencia =>
			{
				// If no parameter has the captured name, FindIndex gives -1 and the next line
				// throws IndexOutOfRangeException.
				int v_indice = Array.FindIndex(p_parametros, p_parametro => p_parametro.Name == p_coincidencia.Groups[1].Value);
				object v_valor = p_args[v_indice];
				// The escaper is chosen by the parameter's declared type rather than by the
				// runtime type of the value, so a null value still finds its escaper.
				Type v_tipo = p_parametros[v_indice].ParameterType;
				Func<object, string> v_escapaValor;

				// Any declared type with no registered escaper throws InvalidOperationException,
				// so SQL text is never produced with that placeholder left unescaped.
				if(escapaValorSql.TryGetValue(v_tipo, out v_escapaValor))
					return v_escapaValor(v_valor);
				else
					throw new InvalidOperationException();
			});
			// When the text has no placeholders, Replace returns it unchanged.
			return v_resultado;
		}
	}
}
