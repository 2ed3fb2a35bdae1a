using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Dalrazo.Rf.Objetos;
using Xunit;

/// <summary>Connects through ConexionBd in an application domain of its own.</summary>
public class Sonda : MarshalByRefObject
{
    public string Conectar()
    {
        string error = null;
        var conexion = ConexionBd.Conectar("root", "", Bd.Origen, mensaje => error = mensaje);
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
        File.WriteAllText(fichero, valor == null ? "<configuration/>"
            : "<configuration><appSettings><add key=\"controlador\" value=\"" + valor + "\"/></appSettings></configuration>");
        var dominio = AppDomain.CreateDomain(valor ?? "ninguno", null,
            new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = fichero });
        try
        {
            return ((Sonda)dominio.CreateInstanceAndUnwrap(typeof(Sonda).Assembly.FullName, typeof(Sonda).FullName)).Conectar();
        }
        finally
        {
            AppDomain.Unload(dominio);
            File.Delete(fichero);
        }
    }

    [Fact]
    public void Conexion_por_el_controlador_configurado()
    {
        Assert.Equal("Oracle.ManagedDataAccess.Client.OracleConnection Closed", ConControlador("oracle.MANAGEDDATAACCESS"));
        Assert.Equal("Oracle.ManagedDataAccess.Client.OracleConnection Closed", ConControlador(null));
        Assert.Equal("error: \"Npgsql\" no disponible. Comprueba que esté instalado en tu proyecto.", ConControlador("Npgsql"));
        Assert.NotNull(ConexionBd.ConectarOSalir("root", "", Bd.Origen));
    }
}
