/*
 * Exercises the warehouse, stock and article calls of Dalrazo.Rf against the database. Each test
 * seeds the tables through Bd.Preparar with the shared Datos rows, plus rows of its own where
 * needed. It then calls the library through the static conector and checks what comes back, or
 * rereads the stock afterwards. Ejecutar, Articulo and Existencias wrap a query in a context, so
 * one call can read an article, or the quantity pair of an article at a warehouse, optionally
 * narrowed to a location and lot. The Bd collection keeps these tests from running in parallel
 * with other tests of that collection that share the tables.
 */
using System;
using System.Linq;
using Dalrazo;
using Dalrazo.Datos;
using Dalrazo.Datos.Entidades;
using Dalrazo.Rf;
using Dalrazo.Rf.Objetos;
using Xunit;

#pragma warning disable CS0618 // ObtenerEAN13 is obsolete, and still part of the library

[Collection("Bd")]
public class Almacenes
{
    /// <summary>
    /// The group 9 seed has three warehouses, of which W1 and W3 have 'S' in their last column.
    /// LOTES is linked to W2 and W3 only. SIMPLE has one stock row at location and lot '*', and
    /// LOTES has two rows at W1 holding 12/240 and 8/160.
    /// </summary>
    const string Datos = @"
        INSERT INTO ALMACENES VALUES (9, 'W1', 'Central', 'S'), (9, 'W2', 'Muelle', 'N'), (9, 'W3', 'Tienda', 'S');
        INSERT INTO ARTICULOS VALUES (9, 'SIMPLE', 'Tornillo', 'UNI', 'CAJ', 'N', 'N'), (9, 'LOTES', 'Pintura', 'UNI', 'KG', 'S', 'S');
        INSERT INTO ARTICULOS_ALMACENES VALUES (9, 'LOTES', 'W2'), (9, 'LOTES', 'W3');
        INSERT INTO EXISTENCIAS (GRUPO, GAART_COD, GAALMNOM_COD, GAUBIC_COD, LOTE, CANTIDAD1, CANTIDAD2) VALUES
          (9, 'SIMPLE', 'W1', '*', '*', 30, 3),
          (9, 'LOTES', 'W1', 'U1', 'L1', 12, 240), (9, 'LOTES', 'W1', 'U2', 'L2', 8, 160);";

    /// <summary>
    /// Built once for the class and shared by every test, whether a test passes it directly or goes
    /// through Ejecutar.
    /// </summary>
    static readonly Conector conector = new Conector(Bd.Conectar());

    static T Ejecutar<T>(Consulta<IContexto, T> consulta)
    {
        return conector.Ejecutar(consulta);
    }

    /// <summary>
    /// Reads the article of the test group inside the caller's context, so it can be used within
    /// one Ejecutar.
    /// </summary>
    static Articulo Articulo(IContexto contexto, string codigo)
    {
        return UtilidadesArticulo.ObtenerArticulo(contexto, Bd.Empresa.Grupo, codigo);
    }

    /// <summary>
    /// A null location or lot is passed on as null, which the asserts below use for the stock of
    /// the whole warehouse. The second quantity comes back nullable.
    /// </summary>
    static Tuple<Cantidad, Cantidad?> Existencias(string articulo, string almacen, string ubicacion = null, string lote = null)
    {
        return Ejecutar(c =>
        {
            AlmacenRf.ObtenerExistencias(c, Bd.Empresa, new Almacen(almacen, null), ubicacion == null ? null : Ubicacion.Crear(ubicacion),
                lote == null ? null : Lote.Crear(lote), Articulo(c, articulo), out var cantidad, out var cantidad2);
            return Tuple.Create(cantidad, cantidad2);
        });
    }

    [Fact]
    public void Lista_de_preparacion_con_sus_lineas_y_existencias()
    {
        Bd.Preparar(Datos + @"
            INSERT INTO LISTAS_PREPARACION VALUES (9, 1, 'V', 'PV', 50, '2026-12-20 08:30:00', 430, 'Ferretería López');
            INSERT INTO LINEAS_PREPARACION VALUES (9, 1, 'V', 'PV', 50, 1, 'SIMPLE', 'W1', 'PV', 700, 1, 10, NULL, 3, NULL),
                                                  (9, 1, 'V', 'PV', 50, 2, 'LOTES', 'W1', 'PV', 700, 2, 5, 100, 0, 0);");

        // Takes the conector here rather than a context. The SIMPLE line's pending 7 is its 10
        // less 3, and its NULL second quantity reads back as 0.
        var lista = ListaPreparacion.Obtener(conector, Bd.Empresa, "PV", 50);

        Assert.Equal(new DateTime(2026, 12, 20, 8, 30, 0), lista.Fecha);
        Assert.Equal(430, lista.CodigoCliente);
        Assert.Equal("Ferretería López", lista.NombreCliente);
        var simple = lista.Lineas[0];
        Assert.Equal("Tornillo", simple.Descripcion);
        Assert.Equal("W1", simple.Almacen.Codigo);
        Assert.Equal((Cantidad)7, simple.CantidadPendiente);
        Assert.Equal((Cantidad)0, simple.Cantidad2);
        var unico = Assert.Single(simple.DetalleUbicaciones);
        Assert.Equal(Ubicacion.Asterisco, unico.Ubicacion);
        Assert.Equal((Cantidad)30, unico.CantidadDisponible);
        Assert.Equal((Cantidad)3, unico.CantidadDisponible2);
        var lotes = lista.Lineas[1];
        // One detail for each stock row of LOTES at W1, in U1/L1 then U2/L2 order.
        Assert.Equal(new[] { "U1/L1", "U2/L2" }, lotes.DetalleUbicaciones.Select(d => d.CodigoUbicacion + "/" + d.CodigoLote));
        Assert.Equal((Cantidad)8, lotes.DetalleUbicaciones.Buscar(Ubicacion.Crear("U2"), Lote.Crear("L2")).CantidadDisponible);
        // A list number with no rows gives null rather than an exception.
        Assert.Null(Ejecutar(c => ListaPreparacion.Obtener(c, Bd.Empresa, "PV", 51)));
    }

    [Fact]
    public void Almacenes_del_grupo_de_inventario_y_del_articulo()
    {
        Bd.Preparar(Datos);

        Assert.Equal(new[] { "W1", "W2", "W3" }, Ejecutar(c => AlmacenRf.ObtenerAlmacenes(c, Bd.Empresa)).Select(a => a.Codigo));
        // W2 is left out here, being the one warehouse marked 'N'.
        Assert.Equal(new[] { "W1", "W3" }, Ejecutar(c => AlmacenRf.ObtenerAlmacenesInventario(c, Bd.Empresa)).Select(a => a.Codigo));
        var delArticulo = Ejecutar(c => AlmacenRf.ObtenerAlmacenesArticulo(c, Bd.Empresa, Articulo(c, "LOTES")));
        Assert.Equal(new[] { "Muelle", "Tienda" }, delArticulo.Select(a => a.Descripcion));
        // A null company is refused with ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => Ejecutar(c => AlmacenRf.ObtenerAlmacenes(c, null)));
    }

    [Fact]
    public void Existencias_por_almacen_y_por_lote_y_ubicacion()
    {
        Bd.Preparar(Datos);

        // Both locations of W1 are summed: 12 + 8 = 20 and 240 + 160 = 400.
        Assert.Equal(Tuple.Create((Cantidad)20, (Cantidad?)400), Existencias("LOTES", "W1"));
        Assert.Equal(Tuple.Create((Cantidad)8, (Cantidad?)160), Existencias("LOTES", "W1", "U2", "L2"));
        // With no stock row for SIMPLE at W2, both quantities come back as zero, not null.
        Assert.Equal(Tuple.Create((Cantidad)0, (Cantidad?)0), Existencias("SIMPLE", "W2"));
    }

    [Fact]
    public void Recuento_por_almacen_y_por_lote_y_ubicacion()
    {
        Bd.Preparar(Datos);

        Ejecutar(c =>
        {
            // The recount replaces the stock rather than adding to it: SIMPLE at W1 becomes 25 and
            // 2.
            AlmacenRf.ActualizarRecuentoExistencias(c, Bd.Empresa, new Almacen("W1", null), null, null, Articulo(c, "SIMPLE"), 25, 2);
            AlmacenRf.ActualizarRecuentoExistencias(c, Bd.Empresa, new Almacen("W1", null), Ubicacion.Crear("U1"), Lote.Crear("L1"), Articulo(c, "LOTES"), 11, null);
            return 0;
        });

        Assert.Equal(Tuple.Create((Cantidad)25, (Cantidad?)2), Existencias("SIMPLE", "W1"));
        Assert.Equal(Tuple.Create((Cantidad)11, (Cantidad?)0), Existencias("LOTES", "W1", "U1", "L1"));
        // The 11 recounted at U1/L1 plus the untouched 8 at U2/L2.
        Assert.Equal((Cantidad)19, Existencias("LOTES", "W1").Item1);
    }

    [Fact]
    public void Cambio_de_ubicacion_lleva_existencias_de_un_sitio_a_otro()
    {
        Bd.Preparar(Datos);

        Ejecutar(c =>
        {
            AlmacenRf.CambiarUbicacion(c, Bd.Empresa, Articulo(c, "LOTES"), new Almacen("W1", null), Ubicacion.Crear("U1"), Lote.Crear("L1"),
                new Almacen("W2", null), Ubicacion.Crear("M1"), Lote.Crear("L1"), 5, 100, "TRASP");
            AlmacenRf.CambiarUbicacion(c, Bd.Empresa, Articulo(c, "SIMPLE"), new Almacen("W1", null), null, null,
                new Almacen("W3", null), null, null, 10, null, "TRASP");
            return 0;
        });

        // The source keeps 12 − 5 = 7 and 240 − 100 = 140.
        Assert.Equal(Tuple.Create((Cantidad)7, (Cantidad?)140), Existencias("LOTES", "W1", "U1", "L1"));
        Assert.Equal(Tuple.Create((Cantidad)5, (Cantidad?)100), Existencias("LOTES", "W2", "M1", "L1"));
        Assert.Equal((Cantidad)20, Existencias("SIMPLE", "W1").Item1);
        Assert.Equal((Cantidad)10, Existencias("SIMPLE", "W3").Item1);
        // Two transfers wrote four TRASP movements, that is, two for each transfer.
        Assert.Equal(4L, Bd.Valor("SELECT COUNT(*) FROM MOVIMIENTOS WHERE GRUPO = 9 AND TIPO_MOVIMIENTO = 'TRASP'"));
        // An empty movement type is refused with ArgumentException.
        Assert.Throws<ArgumentException>(() => Ejecutar(c =>
        {
            AlmacenRf.CambiarUbicacion(c, Bd.Empresa, Articulo(c, "SIMPLE"), new Almacen("W1", null), null, null, new Almacen("W3", null), null, null, 1, null, "");
            return 0;
        }));
    }

    [Fact]
    public void Movimiento_interno_cambia_las_existencias()
    {
        Bd.Preparar(Datos);

        Ejecutar(c =>
        {
            AlmacenRf.InsertarMovimientoInterno(c, Bd.Empresa, Articulo(c, "LOTES"), new Almacen("W1", null), Ubicacion.Crear("U2"), Lote.Crear("L2"), -3, null, "REGUL");
            AlmacenRf.InsertarMovimientoInterno(c, Bd.Empresa, Articulo(c, "SIMPLE"), new Almacen("W1", null), null, null, 4, 1, "REGUL");
            return 0;
        });

        // 8 − 3 leaves 5. With a null second quantity, the 160 is left unchanged.
        Assert.Equal(Tuple.Create((Cantidad)5, (Cantidad?)160), Existencias("LOTES", "W1", "U2", "L2"));
        // 30 + 4 = 34 and 3 + 1 = 4.
        Assert.Equal(Tuple.Create((Cantidad)34, (Cantidad?)4), Existencias("SIMPLE", "W1"));
        Assert.Equal("REGUL", Bd.Valor("SELECT MAX(TIPO_MOVIMIENTO) FROM MOVIMIENTOS WHERE GRUPO = 9"));
    }

    [Fact]
    public void Codigo_escaneado_por_codificacion_o_como_codigo_de_articulo()
    {
        Bd.Preparar(Datos + @"
            INSERT INTO CODIFICACIONES VALUES (9, '8412345678905', 'EAN13', 'SIMPLE', '2020-01-01', NULL, NULL, NULL),
                                              (9, '8400000000000', 'EAN13', 'LOTES', '2020-01-01', '2021-01-01', NULL, NULL);");

        // The scanned code is found through its EAN13 codification, one of the comma-separated
        // types listed.
        Assert.Equal("SIMPLE", ArticuloRf.ObtenerEAN13(conector, Bd.Empresa.Grupo, "8412345678905", "DUN14,EAN13").Codigo);
        // A code with no codification resolves as the article code itself.
        Assert.Equal("LOTES", Ejecutar(c => ArticuloRf.ObtenerEAN13(c, Bd.Empresa.Grupo, "LOTES", "EAN13")).Codigo);
        Assert.True(Ejecutar(c => ArticuloRf.ObtenerEAN13(c, Bd.Empresa.Grupo, "LOTES", "EAN13")).TieneControlLotes);
        // The LOTES codification has an end value set, and looking it up throws DalrazoException
        // with the code in its message.
        var error = Assert.Throws<DalrazoException>(() => ArticuloRf.ObtenerEAN13(conector, Bd.Empresa.Grupo, "8400000000000", "EAN13"));
        Assert.Contains("8400000000000", error.Message);
        // A null conector is refused with ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => ArticuloRf.ObtenerEAN13((IConector)null, Bd.Empresa.Grupo, "SIMPLE", "EAN13"));
    }

    [Fact]
    public void Unidad_de_visualizacion_con_factor_convierte_en_los_dos_sentidos()
    {
        Bd.Preparar(Datos + @"
            INSERT INTO PARAMETROS VALUES (9, 1, 'SGA_GAUNITIP_VISUAL', 'DOC');
            INSERT INTO FACTORES_CONVERSION VALUES (9, 'SIMPLE', 'UNI', 'DOC', 12);
            INSERT INTO LISTAS_PREPARACION VALUES (9, 1, 'V', 'PV', 52, NULL, NULL, NULL);
            INSERT INTO LINEAS_PREPARACION VALUES (9, 1, 'V', 'PV', 52, 1, 'SIMPLE', 'W1', 'PV', 700, 1, 24, 2, 12, 1);");

        var linea = ListaPreparacion.Obtener(conector, Bd.Empresa, "PV", 52).Lineas[0];
        // With DOC as the display unit and 12 UNI per DOC, the pending (24 − 12) / 12 gives 1.
        Assert.Equal((Cantidad)1, linea.CantidadPendiente);
        // The 30 UNI in stock show as 30 / 12 = 2.5 DOC.
        Assert.Equal((Cantidad)2.5m, linea.DetalleUbicaciones[0].CantidadDisponible);
        // The second quantity, 2 less 1, is not converted.
        Assert.Equal((Cantidad)1, linea.CantidadPendiente2);

        Assert.Equal((Cantidad)2.5m, Existencias("SIMPLE", "W1").Item1);
        Ejecutar(c =>
        {
            AlmacenRf.ActualizarRecuentoExistencias(c, Bd.Empresa, new Almacen("W1", null), null, null, Articulo(c, "SIMPLE"), 4, 3);
            return 0;
        });
        // Counting 4 DOC stores 4 × 12 = 48 in the base unit, while the second quantity of 3 is
        // stored as given.
        Assert.Equal(48m, Bd.Valor("SELECT CANTIDAD1 FROM EXISTENCIAS WHERE GRUPO = 9 AND GAART_COD = 'SIMPLE'"));
        Assert.Equal(3m, Bd.Valor("SELECT CANTIDAD2 FROM EXISTENCIAS WHERE GRUPO = 9 AND GAART_COD = 'SIMPLE'"));
        Assert.Equal((Cantidad)4, Existencias("SIMPLE", "W1").Item1);
    }
}
