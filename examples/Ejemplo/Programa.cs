// Example: connects through ConexionBd to the database that App.config names and prints the
// group's warehouses, the stock of an item and a picking list with its lines.
using System;
using System.Configuration;
using Dalrazo.Datos;
using Dalrazo.Datos.Entidades;
using Dalrazo.Rf;
using Dalrazo.Rf.Objetos;

class Grupo : IGrupoEmpresas
{
    public int Codigo { get; set; }
}

class Empresa : IEmpresa
{
    public int Codigo { get; set; }
    public IGrupoEmpresas Grupo { get; set; }
}

static class Programa
{
    static int Main()
    {
        var ajustes = ConfigurationManager.AppSettings;
        // Connects with the user, password and database named in App.config's appSettings.
        var conexion = ConexionBd.Conectar(ajustes["usuario"], ajustes["password"], ajustes["bd"]);
        // A null connection ends the program with exit code 1, before any query runs.
        if (conexion == null)
            return 1;
        var empresa = new Empresa { Codigo = 1, Grupo = new Grupo { Codigo = 1 } };
        var conector = new Conector(conexion);

        // Each Ejecutar call is a transaction of its own, so the warehouses, the stock and the
        // picking list below are read in three separate transactions.
        foreach (var almacen in conector.Ejecutar(contexto => AlmacenRf.ObtenerAlmacenes(contexto, empresa)))
            Console.WriteLine($"Almacén {almacen.Codigo}: {almacen.Descripcion}");

        conector.Ejecutar(contexto =>
        {
            var articulo = UtilidadesArticulo.ObtenerArticulo(contexto, empresa.Grupo, "TOR10");
            // Only the warehouse code is needed here, so the description is left null.
            AlmacenRf.ObtenerExistencias(contexto, empresa, new Almacen("01", null), null, null, articulo, out var cantidad, out var cantidad2);
            Console.WriteLine($"Existencias de {articulo.Codigo} en 01: {cantidad} {articulo.PrimeraUnidad}, {cantidad2} {articulo.SegundaUnidad}");
            // Ejecutar needs a result, so the lambda returns the first quantity, which nothing
            // uses.
            return cantidad;
        });

        // This takes the connector, not a context, so it opens its transactions itself.
        var lista = ListaPreparacion.Obtener(conector, empresa, "PV", 1);
        Console.WriteLine($"Lista de preparación {lista.Tipo}-{lista.Numero} para {lista.CodigoCliente} {lista.NombreCliente}, entrega {lista.Fecha:yyyy-MM-dd}");
        foreach (var linea in lista.Lineas)
        {
            Console.WriteLine($"  {linea.Numero}. {linea.CodigoArticulo} {linea.Descripcion}: {linea.Cantidad} {linea.UnidadTipo1}, pendiente {linea.CantidadPendiente}");
            foreach (var detalle in linea.DetalleUbicaciones)
                Console.WriteLine($"     {detalle.CodigoUbicacion} / {detalle.CodigoLote}: disponible {detalle.CantidadDisponible}");
        }
        return 0;
    }
}
