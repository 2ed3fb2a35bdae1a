/*
 * Tests how connections are opened. ConexionBd picks its client from the "controlador" app
 * setting. Each setting is tried by writing a temporary configuration file and running Sonda
 * inside a new application domain that reads it, because a domain's configuration file is fixed
 * when the domain is created. ConexionOracleManagedDataAccess is tested with plain values, with a
 * format string, with a password that contains a semicolon, and with bad data sources.
 * Transacciones checks that Ejecutar and EjecutarConsulta commit on return, roll back and rethrow
 * on an exception, and leave the connection in the state they found it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Dalrazo.Rf.Objetos;
using Xunit;

/// <summary>Connects through ConexionBd in an application domain of its own.</summary>
public class Sonda : MarshalByRefObject
{
    /// <summary>
    /// Returns a string, not the connection, because only this plain result comes back across the
    /// domain boundary.
    /// </summary>
    public string Conectar()
    {
        string error = null;
        var conexion = ConexionBd.Conectar("root", "", Bd.Origen, mensaje => error = mensaje);
        // A null connection means failure, and the text then carries the message that the callback
        // captured.
        return conexion == null ? "error: " + error : conexion.GetType().FullName + " " + conexion.State;
    }
}

[Collection("Bd")]
public class Conexiones
{
    /// <summary>ConexionBd.Conectar run where the app setting "controlador" has this value.</summary>
    static string ConControlador(string valor)
    {
        var fichero = Path.GetTempFileName();
        // When the value is null, the file has no appSettings at all, so the key is missing rather
        // than empty.
        File.WriteAllText(fichero, valor == null ? "<configuration/>"
            : "<configuration><appSettings><add key=\"controlador\" value=\"" + valor + "\"/></appSettings></configuration>");
        // The same base directory lets the new domain load this test assembly and its
        // dependencies.
        var dominio = AppDomain.CreateDomain(valor ?? "ninguno", null,
            new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = fichero });
        try
        {
            // The returned object is a proxy, so Conectar runs inside the new domain under its
            // configuration.
            return ((Sonda)dominio.CreateInstanceAndUnwrap(typeof(Sonda).Assembly.FullName, typeof(Sonda).FullName)).Conectar();
        }
        finally
        {
            // Unloading comes before the delete, and both sit in finally so that a failed
            // assertion leaves neither the domain nor the file behind.
            AppDomain.Unload(dominio);
            File.Delete(fichero);
        }
    }

    [Fact]
    public void Conexion_por_el_controlador_configurado()
    {
        // The setting's value is matched regardless of case, and a missing setting gives the same
        // Oracle client.
        Assert.Equal("Oracle.ManagedDataAccess.Client.OracleConnection Closed", ConControlador("oracle.MANAGEDDATAACCESS"));
        Assert.Equal("Oracle.ManagedDataAccess.Client.OracleConnection Closed", ConControlador(null));
        // An unsupported client yields no connection, only the message passed to the callback.
        Assert.Equal("error: \"Npgsql\" no disponible. Comprueba que esté instalado en tu proyecto.", ConControlador("Npgsql"));
        Assert.NotNull(ConexionBd.ConectarOSalir("root", "", Bd.Origen));
    }
}

[Collection("Bd")]
public class ConexionesOracle
{
    [Fact]
    public void Conexion_por_valores_o_por_cadena_con_formato()
    {
        var errores = new List<string>();
        // {0}, {1} and {2} receive the user, the password and the data source, in that order.
        const string cadena = "User Id={0};Password={1};Data Source={2}";

        Assert.Equal(ConnectionState.Closed, ConexionOracleManagedDataAccess.Conectar(cadena, "root", "", Bd.Origen, errores.Add).State);
        Assert.NotNull(ConexionOracleManagedDataAccess.ConectarOSalir(cadena, "root", "", Bd.Origen));
        Assert.NotNull(ConexionOracleManagedDataAccess.ConectarOSalir("root", "", Bd.Origen));
        // A password containing a semicolon checks that the value survives being placed into the
        // connection string.
        Bd.Ejecutar("CREATE OR REPLACE USER 'clave'@'%' IDENTIFIED BY 'cla;ve'; GRANT ALL ON CS_ACCSPY_PKG.* TO 'clave'@'%';");
        Assert.NotNull(ConexionOracleManagedDataAccess.Conectar(cadena, "clave", "cla;ve", Bd.Origen, errores.Add));
        // None of the successful calls has reported an error.
        Assert.Empty(errores);

        // An unknown database gives null and exactly one message, which names that database.
        Assert.Null(ConexionOracleManagedDataAccess.Conectar("root", "", "127.0.0.1:3306/NO_EXISTE", errores.Add));
        Assert.Contains("NO_EXISTE", Assert.Single(errores));
        // With no data source the second message is recorded.
        Assert.Null(ConexionOracleManagedDataAccess.Conectar("root", "", "", errores.Add));
        Assert.Equal("No se indicó base de datos", errores[1]);
    }
}

[Collection("Bd")]
public class Transacciones
{
    /// <summary>
    /// Adds a group 9 parameter row named by the argument, inside the given transaction, and
    /// returns the affected row count (1).
    /// </summary>
    static int Insertar(IDbTransaction transaccion, string nombre)
    {
        using (var comando = transaccion.Connection.CreateCommand())
        {
            comando.Transaction = transaccion;
            comando.CommandText = "INSERT INTO PARAMETROS VALUES (9, 1, '" + nombre + "', '1')";
            return comando.ExecuteNonQuery();
        }
    }

    static object Parametros()
    {
        // The sorted GROUP_CONCAT turns the surviving rows into one string such as "A,C".
        return Bd.Valor("SELECT GROUP_CONCAT(NOMBRE ORDER BY NOMBRE) FROM PARAMETROS WHERE GRUPO = 9");
    }

    [Fact]
    public void Confirma_lo_hecho_y_deshace_si_falla()
    {
        Bd.Preparar("");
        var conexion = Bd.Conectar();
        var fallo = new InvalidOperationException();

        // An action that returns normally is committed.
        conexion.Ejecutar(transaccion => { Insertar(transaccion, "A"); });
        // An exception inside the action comes back as the very same instance, and the insert of B
        // is rolled back.
        Assert.Same(fallo, Assert.Throws<InvalidOperationException>(() => conexion.Ejecutar(transaccion => { Insertar(transaccion, "B"); throw fallo; })));
        Assert.Equal(1, conexion.Ejecutar(transaccion => Insertar(transaccion, "C")));
        Assert.Same(fallo, Assert.Throws<InvalidOperationException>(() => conexion.EjecutarConsulta<int>(transaccion => { Insertar(transaccion, "D"); throw fallo; })));
        // Only A and C remain, so both failing calls rolled back their inserts.
        Assert.Equal("A,C", Parametros());
        // A connection that was closed before the calls is closed again after them.
        Assert.Equal(ConnectionState.Closed, conexion.State);

        // A connection that the caller opened stays open after the call.
        conexion.Open();
        Assert.Equal(1, conexion.EjecutarConsulta(transaccion => Insertar(transaccion, "E")));
        Assert.Equal(ConnectionState.Open, conexion.State);
        Assert.Equal("A,C,E", Parametros());
        // The cast selects the Accion overload, whose null argument is refused.
        Assert.Throws<ArgumentNullException>(() => conexion.Ejecutar((UtilidadesBd.Accion)null));
    }
}
