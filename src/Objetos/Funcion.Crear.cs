using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Dalrazo.Rf.Objetos.Bd;
using Dalrazo.Rf.Objetos.Bd.OleDb;
using Dalrazo.Rf.Objetos.Bd.OleDb.Descriptores;
using Dalrazo.Rf.Objetos.Bd.OracleClient;

namespace Dalrazo.Rf.Objetos
{
	/// <summary>
	/// Delegates of the forms that Funcion.CrearSql takes and gives back.
	/// </summary>
	public delegate TResultado _Func<in T1, in T2, out TResultado>(T1 p_arg1, T2 p_arg2);
	public delegate TResultado _Func<in T1, in T2, in T3, in T4, in T5, in T6, in T7, in T8, in T9, in T10, in T11, in T12, in T13, in T14, in T15, in T16, in T17, in T18, in T19, in T20, in T21, in T22, in T23, in T24, in T25, in T26, in T27, in T28, in T29, in T30, in T31, in T32, in T33, in T34, in T35, in T36, in T37, in T38, in T39, in T40, in T41, in T42, in T43, in T44, in T45, in T46, in T47, in T48, in T49, in T50, in T51, in T52, in T53, in T54, in T55, in T56, in T57, in T58, in T59, in T60, in T61, in T62, in T63, out TResultado>(T1 p_arg1, T2 p_arg2, T3 p_arg3, T4 p_arg4, T5 p_arg5, T6 p_arg6, T7 p_arg7, T8 p_arg8, T9 p_arg9, T10 p_arg10, T11 p_arg11, T12 p_arg12, T13 p_arg13, T14 p_arg14, T15 p_arg15, T16 p_arg16, T17 p_arg17, T18 p_arg18, T19 p_arg19, T20 p_arg20, T21 p_arg21, T22 p_arg22, T23 p_arg23, T24 p_arg24, T25 p_arg25, T26 p_arg26, T27 p_arg27, T28 p_arg28, T29 p_arg29, T30 p_arg30, T31 p_arg31, T32 p_arg32, T33 p_arg33, T34 p_arg34, T35 p_arg35, T36 p_arg36, T37 p_arg37, T38 p_arg38, T39 p_arg39, T40 p_arg40, T41 p_arg41, T42 p_arg42, T43 p_arg43, T44 p_arg44, T45 p_arg45, T46 p_arg46, T47 p_arg47, T48 p_arg48, T49 p_arg49, T50 p_arg50, T51 p_arg51, T52 p_arg52, T53 p_arg53, T54 p_arg54, T55 p_arg55, T56 p_arg56, T57 p_arg57, T58 p_arg58, T59 p_arg59, T60 p_arg60, T61 p_arg61, T62 p_arg62, T63 p_arg63);
	public delegate TResultado _Func<in T1, in T2, in T3, in T4, in T5, in T6, in T7, in T8, in T9, in T10, in T11, in T12, in T13, in T14, in T15, in T16, in T17, in T18, in T19, in T20, in T21, in T22, in T23, in T24, in T25, in T26, in T27, in T28, in T29, in T30, in T31, in T32, in T33, in T34, in T35, in T36, in T37, in T38, in T39, in T40, in T41, in T42, in T43, in T44, in T45, in T46, in T47, in T48, in T49, in T50, in T51, in T52, in T53, in T54, in T55, in T56, in T57, in T58, in T59, in T60, in T61, in T62, in T63, in T64, out TResultado>(T1 p_arg1, T2 p_arg2, T3 p_arg3, T4 p_arg4, T5 p_arg5, T6 p_arg6, T7 p_arg7, T8 p_arg8, T9 p_arg9, T10 p_arg10, T11 p_arg11, T12 p_arg12, T13 p_arg13, T14 p_arg14, T15 p_arg15, T16 p_arg16, T17 p_arg17, T18 p_arg18, T19 p_arg19, T20 p_arg20, T21 p_arg21, T22 p_arg22, T23 p_arg23, T24 p_arg24, T25 p_arg25, T26 p_arg26, T27 p_arg27, T28 p_arg28, T29 p_arg29, T30 p_arg30, T31 p_arg31, T32 p_arg32, T33 p_arg33, T34 p_arg34, T35 p_arg35, T36 p_arg36, T37 p_arg37, T38 p_arg38, T39 p_arg39, T40 p_arg40, T41 p_arg41, T42 p_arg42, T43 p_arg43, T44 p_arg44, T45 p_arg45, T46 p_arg46, T47 p_arg47, T48 p_arg48, T49 p_arg49, T50 p_arg50, T51 p_arg51, T52 p_arg52, T53 p_arg53, T54 p_arg54, T55 p_arg55, T56 p_arg56, T57 p_arg57, T58 p_arg58, T59 p_arg59, T60 p_arg60, T61 p_arg61, T62 p_arg62, T63 p_arg63, T64 p_arg64);

	/// <summary>
	/// A row of a SQL query handed back as the reader's record itself.
	/// </summary>
	public interface IProxyDataRecord
	{
		IDataRecord DataRecord { get; }
	}

	/// <summary>
	/// Makes the code that calls the database from delegate types: stored procedures through
	/// Crear, SQL text through CrearSql. What is made is kept by connection type, delegate type and
	/// trace, and made again for none of them.
	/// </summary>
	public static partial class Funcion
	{
		/// <summary>
		/// How the generated calls behave; Traza writes the rows that a procedure returns.
		/// </summary>
		public class Config
		{
			public static readonly Config Predeterminada = new Config();

			public bool Traza { get; set; }
		}

		/// <summary>
		/// Each CLR type, and its nullable, and the descriptor that takes it to and from the database.
		/// </summary>
		private static readonly Dictionary<Type, IDescriptorTipo> tipos = new Dictionary<Type, IDescriptorTipo>
		{
			{ typeof(bool), new DescriptorBoolean() }, { typeof(bool?), new DescriptorBooleanNulable() },
			{ typeof(DateTime), new DescriptorDateTime() }, { typeof(DateTime?), new DescriptorDateTimeNulable() },
			{ typeof(decimal), new DescriptorDecimal() }, { typeof(decimal?), new DescriptorDecimalNulable() },
			{ typeof(double), new DescriptorDouble() }, { typeof(double?), new DescriptorDoubleNulable() },
			{ typeof(short), new DescriptorInt16() }, { typeof(short?), new DescriptorInt16Nulable() },
			{ typeof(int), new DescriptorInt32() }, { typeof(int?), new DescriptorInt32Nulable() },
			{ typeof(long), new DescriptorInt64() }, { typeof(long?), new DescriptorInt64Nulable() },
			{ typeof(float), new DescriptorSingle() }, { typeof(float?), new DescriptorSingleNulable() },
			{ typeof(ushort), new DescriptorUInt16() }, { typeof(ushort?), new DescriptorUInt16Nulable() },
			{ typeof(uint), new DescriptorUInt32() }, { typeof(uint?), new DescriptorUInt32Nulable() },
			{ typeof(string), new DescriptorString() }
		};

		private const string conexionOracle = "Oracle.ManagedDataAccess.Client.OracleConnection";
		private const string conexionOleDb = "System.Data.OleDb.OleDbConnection";

		private static readonly Dictionary<string, Func<Type, Config, Delegate>> factorias = new Dictionary<string, Func<Type, Config, Delegate>>
		{
			{ conexionOracle, FactoriaMetodosOracleClient.CrearFactoria(tipos, conexionOracle) },
			{ conexionOleDb, FactoriaMetodosOleDb.CrearFactoria(tipos, conexionOleDb) }
		};

		private static readonly Dictionary<string, Func<Delegate, Type, Config, Delegate>> factoriasSql = new Dictionary<string, Func<Delegate, Type, Config, Delegate>>
		{
			{ conexionOracle, FactoriaMetodosOracleClient.CrearFactoriaSql(tipos, conexionOracle) },
			{ conexionOleDb, FactoriaMetodosOleDb.CrearFactoriaSql(tipos, conexionOleDb) }
		};

		private static readonly Dictionary<ClaveCache, Delegate> cache = new Dictionary<ClaveCache, Delegate>();

		/// <summary>
		/// A named placeholder of the SQL text, such as :nombre; group 1 is the name.
		/// </summary>
		private static readonly Regex parametroNombradoSql = new Regex(@":([A-Za-z_]\w*)");

		/// <summary>
		/// The SQL literal of a value by its declared type: null is NULL, a string is quoted with its
		/// quotes doubled, anything else takes its descriptor's literal form.
		/// </summary>
		private static readonly Dictionary<Type, Func<object, string>> escapaValorSql = tipos.ToDictionary(
			p_tipo => p_tipo.Key,
			p_tipo => p_tipo.Key == typeof(string)
				? (Func<object, string>)(p_valor => p_valor == null ? "NULL" : "'" + ((string)p_valor).Replace("'", "''") + "'")
				: p_valor => p_valor == null ? "NULL" : string.Format(CultureInfo.InvariantCulture, p_tipo.Value.FormatoLiteral, p_valor));

		/// <summary>
		/// The call to a stored procedure that TDelegado describes, for this kind of connection; the
		/// first parameter of the delegate is the transaction.
		/// </summary>
		public static TDelegado Crear<TDelegado>(IDbConnection p_conexion, Funcion.Config p_config = null) where TDelegado : class
		{
			if(p_conexion == null)
				throw new ArgumentNullException("p_conexion");
			p_config = p_config ?? Funcion.Config.Predeterminada;
			return (TDelegado)(object)Obtener(p_conexion, typeof(TDelegado), p_config, p_tipoConexion => factorias[p_tipoConexion](typeof(TDelegado), p_config));
		}

		private static Delegate CrearSql<TResultado>(IDbConnection p_conexion, Delegate p_sql, Type p_tipoDelegado, Funcion.Config p_config)
		{
			return Obtener(p_conexion, p_tipoDelegado, p_config, p_tipoConexion => factoriasSql[p_tipoConexion](p_sql, p_tipoDelegado, p_config));
		}

		private static Delegate Obtener(IDbConnection p_conexion, Type p_tipoDelegado, Funcion.Config p_config, Func<string, Delegate> p_crear)
		{
			ClaveCache v_clave = new ClaveCache { TipoConexion = p_conexion.GetType().FullName, TipoDelegado = p_tipoDelegado, Traza = p_config.Traza };
			Delegate v_delegado;
			lock(cache)
			{
				if(!cache.TryGetValue(v_clave, out v_delegado))
					cache.Add(v_clave, v_delegado = p_crear(v_clave.TipoConexion));
			}
			return v_delegado;
		}
	}
}
