// Stand-in for Oracle's managed driver (assembly Oracle.ManagedDataAccess), which can't be had
// here. It holds only the members that Dalrazo.Rf calls and hands every call on to MariaDB through
// MySqlConnector: "Data Source" takes Oracle's easy-connect form host:port/database, parameters of a
// stored procedure bind by position (ODP.NET's default), an empty string goes as NULL (as Oracle
// keeps it), and a RefCursor output parameter receives the rows that the procedure selects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using MySqlConnector;
using Oracle.ManagedDataAccess.Types;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType
    {
        RefCursor = 121
    }

    public sealed class OracleConnectionStringBuilder : DbConnectionStringBuilder
    {
        public OracleConnectionStringBuilder() { }

        public OracleConnectionStringBuilder(string p_cadena) { ConnectionString = p_cadena; }

        public string UserID { get { return Leer("User Id"); } set { this["User Id"] = value; } }

        public string Password { get { return Leer("Password"); } set { this["Password"] = value; } }

        public string DataSource { get { return Leer("Data Source"); } set { this["Data Source"] = value; } }

        string Leer(string p_clave)
        {
            object v_valor;
            return TryGetValue(p_clave, out v_valor) ? (string)v_valor : null;
        }
    }

    public sealed class OracleConnection : IDbConnection
    {
        internal readonly MySqlConnection conexion = new MySqlConnection();
        string cadena;

        public OracleConnection(string p_cadena) { ConnectionString = p_cadena; }

        /// <summary>Data Source host:port/database becomes the MariaDB server, port and database.</summary>
        public string ConnectionString
        {
            get { return cadena; }
            set
            {
                var v_oracle = new OracleConnectionStringBuilder(value);
                // Only the host:port/database form is accepted here, with the port falling back to
                // MariaDB's 3306. ODP.NET also takes a TNS alias or a full connect descriptor as
                // Data Source, which this stub rejects with ArgumentException.
                var v_origen = Regex.Match(v_oracle.DataSource ?? "", @"^([^:/]+)(?::(\d+))?/(.+)$");
                if (!v_origen.Success)
                    throw new ArgumentException("Data Source debe tener la forma host:puerto/base de datos");
                var v_mysql = new MySqlConnectionStringBuilder
                {
                    Server = v_origen.Groups[1].Value,
                    Port = v_origen.Groups[2].Success ? uint.Parse(v_origen.Groups[2].Value) : 3306,
                    Database = v_origen.Groups[3].Value,
                    UserID = v_oracle.UserID,
                    Password = v_oracle.Password
                };
                conexion.ConnectionString = v_mysql.ConnectionString;
                cadena = value;
            }
        }

        public int ConnectionTimeout { get { return conexion.ConnectionTimeout; } }
        public string Database { get { return conexion.Database; } }
        public ConnectionState State { get { return conexion.State; } }
        public void Open() { conexion.Open(); }
        public void Close() { conexion.Close(); }
        public void Dispose() { conexion.Dispose(); }
        public void ChangeDatabase(string p_bd) { conexion.ChangeDatabase(p_bd); }
        public IDbTransaction BeginTransaction() { return new OracleTransaction(this, conexion.BeginTransaction()); }
        public IDbTransaction BeginTransaction(IsolationLevel p_nivel) { return new OracleTransaction(this, conexion.BeginTransaction(p_nivel)); }
        public IDbCommand CreateCommand() { return new OracleCommand { Connection = this }; }
    }

    public sealed class OracleTransaction : IDbTransaction
    {
        internal readonly MySqlTransaction transaccion;
        readonly OracleConnection conexion;

        internal OracleTransaction(OracleConnection p_conexion, MySqlTransaction p_transaccion)
        {
            conexion = p_conexion;
            transaccion = p_transaccion;
        }

        public IDbConnection Connection { get { return conexion; } }
        public IsolationLevel IsolationLevel { get { return transaccion.IsolationLevel; } }
        public void Commit() { transaccion.Commit(); }
        public void Rollback() { transaccion.Rollback(); }
        public void Dispose() { transaccion.Dispose(); }
    }

    public sealed class OracleParameter : IDbDataParameter
    {
        public OracleDbType OracleDbType { get; set; }
        public DbType DbType { get; set; }
        public ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public bool IsNullable { get { return true; } }
        public string ParameterName { get; set; }
        public string SourceColumn { get; set; }
        public DataRowVersion SourceVersion { get; set; }
        public object Value { get; set; }
        public byte Precision { get; set; }
        public byte Scale { get; set; }
        public int Size { get; set; }
    }

    public sealed class OracleParameterCollection : ArrayList, IDataParameterCollection
    {
        public object this[string p_nombre]
        {
            get { return this[IndexOf(p_nombre)]; }
            set { this[IndexOf(p_nombre)] = value; }
        }

        public bool Contains(string p_nombre) { return IndexOf(p_nombre) >= 0; }

        public int IndexOf(string p_nombre)
        {
            return FindIndex(p => p.ParameterName == p_nombre);
        }

        public void RemoveAt(string p_nombre) { RemoveAt(IndexOf(p_nombre)); }

        int FindIndex(Func<OracleParameter, bool> p_condicion)
        {
            for (int i = 0; i < Count; i++)
                if (p_condicion((OracleParameter)this[i])) return i;
            return -1;
        }
    }

    public sealed class OracleCommand : IDbCommand
    {
        readonly OracleParameterCollection parametros = new OracleParameterCollection();
        MySqlCommand comando;

        public string CommandText { get; set; }
        public int CommandTimeout { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public IDbConnection Connection { get; set; }
        public IDbTransaction Transaction { get; set; }
        public UpdateRowSource UpdatedRowSource { get; set; }
        public IDataParameterCollection Parameters { get { return parametros; } }

        public IDbDataParameter CreateParameter() { return new OracleParameter(); }

        public void Cancel() { comando?.Cancel(); }

        public void Prepare() { }

        public void Dispose() { comando?.Dispose(); }

        /// <summary>
        /// Runs the command. A RefCursor output parameter gets the rows that come back; the
        /// connection serves no other command until they are read.
        /// </summary>
        public int ExecuteNonQuery()
        {
            var v_enlaces = Preparar();
            var v_cursor = parametros.Cast<OracleParameter>().FirstOrDefault(p => p.OracleDbType == OracleDbType.RefCursor);
            int v_filas = -1;
            if (v_cursor == null)
                v_filas = comando.ExecuteNonQuery();
            else
                v_cursor.Value = new OracleRefCursor(comando.ExecuteReader());
            foreach (var v_enlace in v_enlaces.Where(p => p.Key.Direction != ParameterDirection.Input))
                v_enlace.Value.Value = v_enlace.Key.Value;
            return v_filas;
        }

        public IDataReader ExecuteReader() { return ExecuteReader(CommandBehavior.Default); }

        public IDataReader ExecuteReader(CommandBehavior p_comportamiento)
        {
            Preparar();
            return comando.ExecuteReader(p_comportamiento);
        }

        public object ExecuteScalar()
        {
            Preparar();
            return comando.ExecuteScalar();
        }

        /// <summary>
        /// Builds the MySqlConnector command; a stored procedure's parameters take the names that
        /// the routine declares, in order, the return value aside.
        /// </summary>
        Dictionary<MySqlParameter, OracleParameter> Preparar()
        {
            comando?.Dispose();
            comando = new MySqlCommand(CommandText, ((OracleConnection)Connection).conexion, ((OracleTransaction)Transaction)?.transaccion)
            {
                CommandType = CommandType
            };
            var v_enlaces = new Dictionary<MySqlParameter, OracleParameter>();
            var v_nombres = CommandType == CommandType.StoredProcedure ? NombresParametros() : new List<string>();
            int v_posicion = 0;
            foreach (OracleParameter v_parametro in parametros)
            {
                // A RefCursor parameter is never sent to MariaDB. ODP.NET binds it as an output
                // cursor; here ExecuteNonQuery instead fills its Value with a reader over the rows
                // that the procedure selects.
                if (v_parametro.OracleDbType == OracleDbType.RefCursor) continue;
                var v_mysql = new MySqlParameter
                {
                    ParameterName = v_parametro.Direction == ParameterDirection.ReturnValue || CommandType != CommandType.StoredProcedure
                        ? v_parametro.ParameterName ?? "retorno"
                        : v_nombres[v_posicion++],
                    Direction = v_parametro.Direction,
                    DbType = v_parametro.DbType,
                    // Oracle holds an empty string as NULL.
                    Value = v_parametro.Value == null || "".Equals(v_parametro.Value) ? DBNull.Value : v_parametro.Value
                };
                comando.Parameters.Add(v_mysql);
                v_enlaces.Add(v_mysql, v_parametro);
            }
            return v_enlaces;
        }

        List<string> NombresParametros()
        {
            // The command text must be schema.routine, because the second part is read without a
            // check. ODP.NET also accepts an unqualified procedure name, which here throws
            // IndexOutOfRangeException.
            var v_partes = CommandText.Split('.');
            using (var v_consulta = new MySqlCommand(
                "SELECT PARAMETER_NAME FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = @esquema AND SPECIFIC_NAME = @rutina AND ORDINAL_POSITION > 0 ORDER BY ORDINAL_POSITION",
                comando.Connection, comando.Transaction))
            {
                v_consulta.Parameters.AddWithValue("@esquema", v_partes[0]);
                v_consulta.Parameters.AddWithValue("@rutina", v_partes[1]);
                var v_nombres = new List<string>();
                using (var v_lector = v_consulta.ExecuteReader())
                    while (v_lector.Read())
                        v_nombres.Add(v_lector.GetString(0));
                return v_nombres;
            }
        }
    }
}

namespace Oracle.ManagedDataAccess.Types
{
    /// <summary>The rows that a procedure selects, read as the caller reads the cursor.</summary>
    public sealed class OracleRefCursor : IDisposable
    {
        readonly IDataReader filas;

        internal OracleRefCursor(IDataReader p_filas) { filas = p_filas; }

        public IDataReader GetDataReader() { return filas; }

        public void Dispose() { filas.Dispose(); }
    }
}
