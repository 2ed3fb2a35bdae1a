/*
 * Opens database connections by choosing a driver function from a registry filled once in the
 * static constructor and keyed by name without regard to case. Conectar picks the driver from the
 * controlador app setting, or the first registered one when the setting is empty, and reports
 * failures through an error callback while returning null. ConectarOSalir wraps Conectar and ends
 * the process instead of returning null.
 */
using Dalrazo.Datos;
using System;
using System.Configuration;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace Dalrazo.Rf.Objetos
{
    /// <summary>
    /// Se encarga de crear una conexión a la base de datos en funcion de los parametros
    /// de configuración presentes en el app.config.
    /// </summary>
    public static class ConexionBd
    {
        /// <summary>
        /// Each driver function takes user, password, database and error callback, and returns a
        /// connection or null.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, Func<string, string, string, Action<string>, IDbConnection>> controladores;

        static ConexionBd()
        {
            controladores = new System.Collections.Generic.Dictionary<string, Func<string, string, string, Action<string>, IDbConnection>>(StringComparer.OrdinalIgnoreCase);
            controladores.Add("Oracle.ManagedDataAccess", ConexionOracleManagedDataAccess.Conectar);

            // Aggregate throws on an empty sequence, so the list of names is only built when at
            // least one driver is registered.
            if (!controladores.Any())
                Trace.WriteLine("No hay controladores disponibles para conectar con la base de datos.");
            else Trace.WriteLine(
                "Controladores disponibles:\n"
                + controladores.Keys.Select(p_controlador => @"    " + p_controlador)
                                .Aggregate((a, b) => a + "\n" + b));
        }

        /// <summary>
        /// Crea una conexión a la base de datos en funcion de los parametros
        /// de configuración presentes en el app.config.
        /// </summary>
        public static IDbConnection Conectar(
            string p_usuario,
            string p_password,
            string p_bd,
            Action<String> p_error = null)
        {
            // A null callback becomes Console.WriteLine, so every error path below can call
            // p_error without a null check.
            p_error = p_error ?? Console.WriteLine;

            // Example: a setting of oracle.manageddataaccess still finds the Oracle driver because
            // the registry ignores case; an unregistered name is traced, passed to p_error and
            // gives null.
            var controlador = ConfigurationManager.AppSettings["controlador"];
            Func<string, string, string, Action<String>, IDbConnection> conexion;
            if (String.IsNullOrEmpty(controlador))
            {
                conexion = controladores.Values.FirstOrDefault();
                if (conexion == null)
                {
                    Trace.WriteLine("Ningún controlador disponible");
                    p_error("Ningún controlador disponible");
                    return null;
                }
            }
            else if (!controladores.TryGetValue(controlador, out conexion))
            {
                Trace.WriteLine($@"""{controlador}"" no disponible. Comprueba que esté instalado en tu proyecto.");
                p_error($@"""{controlador}"" no disponible. Comprueba que esté instalado en tu proyecto.");
                return null;
            }

            var contexto = conexion(p_usuario, p_password, p_bd, p_error);

            // A null from the driver is passed on to the caller unchanged.
            Trace.WriteLineIf(contexto != null, $"Conectado a {p_usuario}@{p_bd}");

            return contexto;
        }

        public static IDbConnection ConectarOSalir(
            string p_usuario,
            string p_password,
            string p_bd,
            Action<String> p_error = null)
        {
            p_error = p_error ?? Console.WriteLine;

            var contexto = Conectar(p_usuario, p_password, p_bd, p_error);
            if (contexto == null)
            {
                Trace.WriteLine("Imposible conectar con la base de datos.");
                // Exit code 2 marks a failed connection; the return after it only satisfies the
                // compiler, since Environment.Exit does not return.
                Environment.Exit(2);
                return null;
            }

            return contexto;
        }

        /// <summary>
        /// Calls compile only when LLAMADAS_BD is defined, and even then the empty body does
        /// nothing.
        /// </summary>
        [Conditional("LLAMADAS_BD")]
        public static void ComprobarConfiguracionConexion(IDbConnection p_conexion)
        {
        }

        [Conditional("LLAMADAS_BD")]
        [DebuggerStepThrough]
        static void DBMS_SESSION__SET_NLS(IDbTransaction p_transaccion, String p_param, String p_value)
        {
            if (p_transaccion == null) throw new ArgumentNullException("p_transaccion", "La transacción no puede ser nula");
            // The parameter name is placed in the SQL text unquoted, so only names made of
            // letters, digits and underscores, not starting with a digit, are accepted.
            if (!Regex.IsMatch(p_param ?? string.Empty, "^[A-Za-z_][A-Za-z0-9_]*$"))
                throw new ArgumentException("Parámetro de sesión no válido", "p_param");

            // Doubling single quotes keeps the value inside its string literal: O'Brien becomes
            // 'O''Brien'.
            var valor = (p_value ?? string.Empty).Replace("'", "''");

            using (var command = p_transaccion.Connection.CreateCommand())
            {
                command.Connection = p_transaccion.Connection;
                command.Transaction = p_transaccion;

                command.CommandType = System.Data.CommandType.Text;
                command.CommandText = $"ALTER SESSION SET {p_param}='{valor}'";

                Trace.WriteLine($">>> ALTER SESSION SET {p_param}='{p_value}'");
                Stopwatch stop = Stopwatch.StartNew();
                try
                {
                    command.ExecuteNonQuery();
                }
                catch (Exception exception)
                {
                    // The error is traced and rethrown with throw so the caller sees the original
                    // stack; the elapsed time is traced only on success.
                    Trace.WriteLine($"Se ha producido el siguiente error: {Environment.NewLine}{exception.Message}{exception.StackTrace}");
                    throw;
                }
                stop.Stop();
                Trace.WriteLine($"<<< ALTER SESSION SET {p_param}='{p_value}'   // Tiempo transcurrido: {stop.Elapsed.ToString()}");
            }
        }
    }
}
