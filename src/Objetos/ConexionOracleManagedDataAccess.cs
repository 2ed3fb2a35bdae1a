using System;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using Oracle.ManagedDataAccess.Client;
using Dalrazo.Datos;

namespace Dalrazo.Rf.Objetos
{
    /// <summary>
    /// Factories for ODP.NET managed connections, with the same signature as the factories held by
    /// ConexionBd.
    /// </summary>
    public static class ConexionOracleManagedDataAccess
    {
        /// <summary>
        /// Instancia una conexión a la base de datos Oracle para ser usada por la aplicación
        /// </summary>
        /// <param name="p_usuario">Usuario que se empleará</param>
        /// <param name="p_password">Password del Usuario</param>
        /// <param name="p_bd">Nombre de instancia de la BBDD</param>
        /// <param name="p_error">Delegado que se ejecuta para mostrar errores por consola</param>
        /// <returns>La conexión a la base de datos</returns>
        public static IDbConnection Conectar(string p_usuario, string p_password, string p_bd, Action<String> p_error = null)
        {
            p_error = p_error ?? Console.WriteLine;

            Trace.WriteLine("[ConexionOracleManagedDataAccess] Conectando a la base de datos");

            // An empty database name fails before any connection attempt. User and password are
            // not checked here.
            if (String.IsNullOrEmpty(p_bd))
            {
                Trace.WriteLine("No se indicó base de datos");
                p_error("No se indicó base de datos");
                return null;
            }

            // The builder produces the connection string from the separate values, so characters
            // such as ';' in the password do not split it into extra keywords.
            var connectionString = new OracleConnectionStringBuilder()
            {
                UserID = p_usuario,
                Password = p_password,
                DataSource = p_bd,
            };

            return Conectar(connectionString.ConnectionString, p_error);
        }

        /// <summary>
        /// Instancia una conexión a la base de datos Oracle para ser usada por la aplicación
        /// </summary>
        /// <param name="p_cadenaConexion">La cadena de conexión. Debe tener pmarámetros posicionales que corresponderán a Usuario, Password y BBDD</param>
        /// <param name="p_usuario">Usuario que se empleará</param>
        /// <param name="p_password">Password del Usuario</param>
        /// <param name="p_bd">Nombre de instancia de la BBDD</param>
        /// <param name="p_error">Delegado que se ejecuta para mostrar errores por consola</param>
        /// <returns>La conexión a la base de datos</returns>
        public static IDbConnection Conectar(string p_cadenaConexion, string p_usuario, string p_password, string p_bd, Action<String> p_error = null)
        {
            p_error = p_error ?? Console.WriteLine;

            Trace.WriteLine("[ConexionOracleManagedDataAccess] Conectando a la base de datos");

            // Placeholders: {0} is the user, {1} the password and {2} the database. Example: "User
            // Id={0};Password={1};Data Source={2}". Any other unescaped brace makes string.Format
            // throw FormatException, and that exception is not caught here. Each value goes in
            // quoted as the builder quotes it, so a ';' in the password does not split it into
            // extra keywords.
            string connectionString = string.Format(p_cadenaConexion, ValorCadena(p_usuario), ValorCadena(p_password), ValorCadena(p_bd));

            return Conectar(connectionString, p_error);
        }

        /// <summary>
        /// Instancia una conexión a la base de datos Oracle para ser usada por la aplicación.
        /// Si falla la conexión la aplicación termina
        /// </summary>
        /// <param name="p_usuario">Usuario que se empleará</param>
        /// <param name="p_password">Password del Usuario</param>
        /// <param name="p_bd">Nombre de instancia de la BBDD</param>
        /// <param name="p_error">Delegado que se ejecuta para mostrar errores por consola</param>
        /// <returns>La conexión a la base de datos</returns>
        public static IDbConnection ConectarOSalir(string p_usuario
            , string p_password, string p_bd, Action<String> p_error = null)
        {
            // Ends the process with exit code 2 on failure.
            p_error = p_error ?? Console.WriteLine;

            IDbConnection context = Conectar(p_usuario, p_password, p_bd, p_error);
            if (context == null)
            {
                Trace.WriteLine("Imposible conectar con la base de datos.");
                Environment.Exit(2);
                return null;
            }
            return context;
        }

        /// <summary>
        /// Instancia una conexión a la base de datos Oracle para ser usada por la aplicación
        /// </summary>
        /// <param name="p_cadenaConexion">La cadena de conexión. Debe tener pmarámetros posicionales que corresponderán a Usuario, Password y BBDD</param>
        /// <param name="p_usuario">Usuario que se empleará</param>
        /// <param name="p_password">El Password</param>
        /// <param name="p_bd">Nombre de instancia de la BBDD</param>
        /// <param name="p_error">Delegado que se ejecuta para mostrar errores por consola</param>
        /// <returns>La conexión a la base de datos</returns>
        public static IDbConnection ConectarOSalir(string p_cadenaConexion, string p_usuario, string p_password, string p_bd, Action<String> p_error = null)
        {
            // Ends the process with exit code 2 on failure.
            p_error = p_error ?? Console.WriteLine;

            IDbConnection context = Conectar(p_cadenaConexion, p_usuario, p_password, p_bd, p_error);
            if (context == null)
            {
                Trace.WriteLine("Imposible conectar con la base de datos.");
                Environment.Exit(2);
                return null;
            }
            return context;
        }

        /// <summary>
        /// El valor tal como queda tras el '=' en una cadena de conexión, entrecomillado si hace falta.
        /// </summary>
        private static string ValorCadena(string p_valor)
        {
            var v_cadena = new DbConnectionStringBuilder { { "v", p_valor ?? "" } };
            return v_cadena.ConnectionString.Substring(2);
        }

        /// <summary>
        /// Instancia una conexión a la base de datos Oracle para ser usada por la aplicación
        /// </summary>
        /// <param name="p_cadenaConexion">La conexión con los parámetros de Usuario, Contraseña y BBDD</param>
        /// <param name="p_error">Delegado que se ejecuta para mostrar errores por consola</param>
        /// <returns>La conexión a la base de datos</returns>
        private static IDbConnection Conectar(string p_cadenaConexion, Action<String> p_error)
        {
            // Opening is only a test of the credentials. On failure the connection is disposed,
            // the message goes to the callback and null is returned.
            var conexion = new OracleConnection(p_cadenaConexion);
            try
            {
                conexion.Open();
            }
            catch (Exception e)
            {
                Trace.WriteLine($"[{e.GetType().Name}] {e.Message}\n{e.StackTrace}");
                conexion.Dispose();
                p_error(e.Message);
                return null;
            }

            // The connection comes back closed, so callers must Open it before use. With ODP.NET's
            // default pooling, the physical connection returns to the pool here.
            conexion.Close();
            return conexion;
        }
    }

}
