/*
 * Tests the location details and preparation lines. The available quantity of a sales detail is
 * the total minus what has been prepared, and of a purchase detail the total plus what has been
 * prepared. Details are found by location and lot. Cloning copies each detail, so the clone and
 * the original no longer share counts. A LineaPreparacion's prepared quantity is the sum of its
 * details.
 */
using Dalrazo.Datos.Entidades;
using Dalrazo.Rf;
using Xunit;

public class Preparacion
{
    /// <summary>
    /// Builds the list with AddRange, keeping the order given.
    /// </summary>
    static DetalleUbicaciones Detalles(params IDetalleUbicacion[] detalles)
    {
        var lista = new DetalleUbicaciones();
        lista.AddRange(detalles);
        return lista;
    }

    [Fact]
    public void Detalles_de_ventas_y_compras()
    {
        var ventas = new DetalleUbicacionVentas(Ubicacion.Crear("A-01"), Lote.Crear("L1"), 10, 2);
        var compras = new DetalleUbicacionCompras(Ubicacion.Crear("A-01"), Lote.Crear("L1"), 10, 2);
        ventas.CantidadPreparada = 4;
        compras.CantidadPreparada = 4;

        // Sales: 10 − 4 = 6; purchases: 10 + 4 = 14.
        Assert.Equal((Cantidad)6, ventas.CantidadDisponible);
        Assert.Equal((Cantidad)14, compras.CantidadDisponible);
        // The second quantity, 2, is still fully available because nothing of it has been
        // prepared.
        Assert.Equal((Cantidad)2, ventas.CantidadDisponible2);
        ventas.CantidadPreparada2 = null;
        // Once the prepared second quantity is null, the available second quantity is null too.
        Assert.Null(ventas.CantidadDisponible2);
    }

    [Fact]
    public void Buscar_por_ubicacion_y_lote_y_clonar()
    {
        var otro = new DetalleUbicacionVentas(Ubicacion.Crear("A-01"), Lote.Crear("L2"), 5, null);
        var buscado = new DetalleUbicacionVentas(Ubicacion.Crear("A-02"), Lote.Crear("L2"), 7, null);
        var detalles = Detalles(otro, buscado);

        Assert.Same(buscado, detalles.Buscar(Ubicacion.Crear("A-02"), Lote.Crear("L2")));
        // The location matches but the lot does not, so nothing is found.
        Assert.Null(detalles.Buscar(Ubicacion.Crear("A-02"), Lote.Crear("L1")));

        var clon = detalles.Clone();
        clon.Buscar(Ubicacion.Crear("A-02"), Lote.Crear("L2")).CantidadPreparada = 3;
        // The clone's copy of buscado now shows 7 − 3 = 4, while the original still shows 7, so
        // the details were copied and not shared.
        Assert.Equal((Cantidad)4, clon[1].CantidadDisponible);
        Assert.Equal((Cantidad)7, buscado.CantidadDisponible);
    }

    [Fact]
    public void Linea_suma_sus_detalles()
    {
        var a = new DetalleUbicacionVentas(Ubicacion.Asterisco, Lote.Asterisco, 8, 1);
        var b = new DetalleUbicacionVentas(Ubicacion.Crear("B"), Lote.Crear("L"), 8, 1);
        var linea = new LineaPreparacion(1, new Articulo("TOR10", "UNI", "CAJ", false, false), "Tornillo", "PV", 7, 1,
            10, 2, 3, 0, "UNI", "CAJ", new Almacen("01", "Central"), Detalles(a, b));
        a.CantidadPreparada = 1;
        b.CantidadPreparada = 3;
        a.CantidadPreparada2 = 1;

        // The prepared quantity is the sum over the details: 1 + 3 = 4.
        Assert.Equal((Cantidad)4, linea.CantidadPreparada);
        Assert.Equal((Cantidad)3, linea.CantidadPendiente);
        Assert.Equal((Cantidad)1, linea.CantidadPendiente2);

        var clon = (LineaPreparacion)linea.Clone();
        clon.DetalleUbicaciones[0].CantidadPreparada = 5;
        // The changed detail belongs only to the clone: 5 + 3 = 8 there, while the original line
        // still totals 4.
        Assert.Equal((Cantidad)8, clon.CantidadPreparada);
        Assert.Equal((Cantidad)4, linea.CantidadPreparada);
    }
}
