// Helpers of the tests that run against the MariaDB stand-in (bash stubs/bd/iniciar.sh starts it).
// They work on group 9 of its tables, which the sample data leaves empty.
using System;
using System.Data;
using Dalrazo.Datos;
using Dalrazo.Rf.Objetos;
using MySqlConnector;
using Xunit;

/// <summary>
/// Database helpers for the tests that need a live server. Every test class tagged with the "Bd"
/// collection runs one at a time, because they all clear and refill the same group 9 rows.
/// EmpresaPrueba is company 1 of group 9. Conectar hands back the connection that the code under
/// test uses. Ejecutar and Valor open, use and dispose a MySqlConnector connection of their own on
/// each call, so setting up and checking data never touches the connection being tested.
/// </summary>
[CollectionDefinition("Bd", DisableParallelization = true)]
public class ColeccionBd
{
}

class GrupoPrueba : IGrupoEmpresas
{
    public int Codigo => 9;
}

class EmpresaPrueba : IEmpresa
{
    public int Codigo => 1;
    public IGrupoEmpresas Grupo { get; } = new GrupoPrueba();
}

static class Bd
{
    /// <summary>
    /// Host, port and database in the form that the data-source argument of Conectar takes;
    /// ConexionesOracle uses the same form with a database name that does not exist.
    /// </summary>
    public const string Origen = "127.0.0.1:3306/CS_ACCSPY_PKG";

    public static readonly IEmpresa Empresa = new EmpresaPrueba();

    public static IDbConnection Conectar()
    {
        // Conectar returns null on failure and reports the message to the callback, so throwing
        // from the callback turns a failed connection into an exception at once.
        return ConexionOracleManagedDataAccess.Conectar("root", "", Origen, mensaje => throw new InvalidOperationException(mensaje));
    }

    /// <summary>Empties group 9 of every table, then runs the test's own SQL.</summary>
    public static void Preparar(string sql)
    {
        // The test's SQL is appended after the last semicolon, so it runs in the same batch and
        // only after all the deletes.
        Ejecutar(@"DELETE FROM ALMACENES WHERE GRUPO = 9; DELETE FROM ARTICULOS WHERE GRUPO = 9;
            DELETE FROM ARTICULOS_ALMACENES WHERE GRUPO = 9; DELETE FROM EXISTENCIAS WHERE GRUPO = 9;
            DELETE FROM MOVIMIENTOS WHERE GRUPO = 9; DELETE FROM CODIFICACIONES WHERE GRUPO = 9;
            DELETE FROM LISTAS_PREPARACION WHERE GRUPO = 9; DELETE FROM LINEAS_PREPARACION WHERE GRUPO = 9;
            DELETE FROM PARAMETROS WHERE GRUPO = 9; DELETE FROM FACTORES_CONVERSION WHERE GRUPO = 9;" + sql);
    }

    public static void Ejecutar(string sql)
    {
        using (var conexion = new MySqlConnection("Server=127.0.0.1;Port=3306;Database=CS_ACCSPY_PKG;User ID=root"))
        using (var comando = new MySqlCommand(sql, conexion))
        {
            conexion.Open();
            // ExecuteNonQuery runs every statement of the batch, which is how the several deletes
            // and inserts of Preparar go in one call.
            comando.ExecuteNonQuery();
        }
    }

    public static object Valor(string sql)
    {
        using (var conexion = new MySqlConnection("Server=127.0.0.1;Port=3306;Database=CS_ACCSPY_PKG;User ID=root"))
        using (var comando = new MySqlCommand(sql, conexion))
        {
            conexion.Open();
            // ExecuteScalar gives back the first column of the first row, which is enough for
            // single-value checks such as GROUP_CONCAT.
            return comando.ExecuteScalar();
        }
    }
}
