/*
 * Tests the delegates built by Funcion. CrearSql sends fixed SQL text with the arguments placed
 * into it. Crear calls stored routines named by a Nombre attribute or taken from generated
 * delegate types, covering out values, return values and defaults, server errors, and errors
 * raised while rows are read. It also checks the trace written when Config.Traza is set. Every
 * test first installs its routines and rows through Bd.Preparar and then works inside transactions
 * opened by Ejecutar or EjecutarConsulta.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Dalrazo;
using Dalrazo.Datos;
using Dalrazo.Rf.Objetos;
using Xunit;

[Collection("Bd")]
public class Funciones
{
    /// <summary>
    /// Result rows are read into these interfaces, and the property names match the column aliases
    /// of the queries (TEXTO, NUMERO, FECHA, VALOR).
    /// </summary>
    public interface IFila
    {
        string TEXTO { get; }
        int? NUMERO { get; }
        DateTime? FECHA { get; }
    }

    public interface IValor
    {
        int? VALOR { get; }
    }

    /// <summary>
    /// The name in Nombre is the one that errors and traces report, as the later assertions show.
    /// </summary>
    [Nombre("CS_ACCSPY_PKG.PRUEBA_FILAS")]
    public delegate IEnumerable<IValor> PRUEBA_FILAS(IDbTransaction p_transaccion, [NUMBER(4)] int HASTA);

    [Nombre("CS_ACCSPY_PKG.PRUEBA_ERROR")]
    public delegate void PRUEBA_ERROR(IDbTransaction p_transaccion, [VARCHAR2(40)] string MENSAJE);

    /// <summary>
    /// The routines are dropped and then recreated, so Preparar can run this text again.
    /// PRUEBA_FILAS passes 1, 2 and 3 through PRUEBA_VALOR, which signals "fuera de rango" once n
    /// exceeds HASTA; with HASTA 2 the third row fails while the rows are being read.
    /// </summary>
    const string Rutinas = @"
        DROP FUNCTION IF EXISTS PRUEBA_VALOR; DROP PROCEDURE IF EXISTS PRUEBA_FILAS; DROP PROCEDURE IF EXISTS PRUEBA_ERROR;
        CREATE FUNCTION PRUEBA_VALOR(n INT, hasta INT) RETURNS INT DETERMINISTIC
        BEGIN
          IF n > hasta THEN SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'fuera de rango'; END IF;
          RETURN n;
        END;
        CREATE PROCEDURE PRUEBA_FILAS(HASTA INT)
          SELECT PRUEBA_VALOR(t.n, HASTA) AS VALOR FROM (SELECT 1 AS n UNION ALL SELECT 2 UNION ALL SELECT 3) t ORDER BY t.n;
        CREATE PROCEDURE PRUEBA_ERROR(MENSAJE VARCHAR(40)) SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = MENSAJE;";

    /// <summary>Collects what is written to the trace.</summary>
    class Traza : TraceListener
    {
        /// <summary>
        /// Accumulates everything written while the listener is registered; the test clears it
        /// between cases.
        /// </summary>
        public readonly StringBuilder Texto = new StringBuilder();

        public override void Write(string mensaje) => Texto.Append(mensaje);

        public override void WriteLine(string mensaje) => Texto.AppendLine(mensaje);
    }

    /// <summary>
    /// Runs p_sql through the 63-argument CrearSql; its placeholders are :texto, :numero, :fecha
    /// and :objeto.
    /// </summary>
    static TResultado Sql<TResultado>(IDbTransaction p_transaccion, string p_sql, string p_texto, int? p_numero, DateTime p_fecha, object p_objeto)
    {
        // The lambda ignores its arguments and always returns p_sql, so the text is fixed and only
        // the first four arguments, named like the placeholders, carry values.
        var v_funcion = Funcion.CrearSql<TResultado, string, int?, DateTime, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object, object>(p_transaccion.Connection,
            (texto, numero, fecha, objeto, a5, a6, a7, a8, a9, a10, a11, a12, a13, a14, a15, a16, a17, a18, a19, a20, a21, a22, a23, a24, a25, a26, a27, a28, a29, a30, a31, a32, a33, a34, a35, a36, a37, a38, a39, a40, a41, a42, a43, a44, a45, a46, a47, a48, a49, a50, a51, a52, a53, a54, a55, a56, a57, a58, a59, a60, a61, a62, a63) => p_sql);
        // The 59 trailing arguments are always null.
        return v_funcion(p_transaccion, p_texto, p_numero, p_fecha, p_objeto, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null);
    }

    [Fact]
    public void Sql_con_sus_parametros_como_literales()
    {
        Bd.Preparar("INSERT INTO ALMACENES VALUES (9, 'W1', 'Central', 'S'), (9, 'W2', 'Muelle', 'N');");
        var conexion = Bd.Conectar();
        var fecha = new DateTime(2026, 12, 13, 10, 20, 30);

        var fila = Assert.Single(conexion.EjecutarConsulta(t =>
            Sql<IEnumerable<IFila>>(t, "SELECT :texto AS TEXTO, :numero AS NUMERO, :fecha AS FECHA", "O'Brien@dalrazo.es", null, fecha, null).ToArray()));
        Assert.Equal("O'Brien@dalrazo.es", fila.TEXTO);
        Assert.Null(fila.NUMERO);
        Assert.Equal(fecha, fila.FECHA);

        // With IDataRecord, the row is read by column index. Group 9 comes in through :numero, and
        // "Muelle" excludes W2, so only W1 is left.
        var almacenes = conexion.EjecutarConsulta(t =>
            Sql<IEnumerable<IDataRecord>>(t, "SELECT GAALMNOM_COD FROM ALMACENES WHERE GRUPO = :numero AND GAALMNOM_DESCRIP <> :texto ORDER BY 1", "Muelle", 9, fecha, null)
                .Select(r => r.GetString(0)).ToArray());
        Assert.Equal(new[] { "W1" }, almacenes);

        // A string handed in through the object-typed argument is refused with
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => conexion.EjecutarConsulta(t => Sql<IEnumerable<IFila>>(t, "SELECT :objeto AS TEXTO", null, null, fecha, "x")));
    }

    [Fact]
    public void Procedimientos_con_salidas_retorno_errores_y_trazas()
    {
        Bd.Preparar(Rutinas + @"
            INSERT INTO LISTAS_PREPARACION VALUES (9, 1, 'V', 'PV', 60, '2026-12-21 00:00:00', 77, 'Cliente');
            INSERT INTO PARAMETROS VALUES (9, 1, 'P', 'valor');");
        var conexion = Bd.Conectar();

        conexion.Ejecutar(t =>
        {
            var lista = Funcion.Crear<Cs_accspy_pkg__DAME_LISTAPREPARACION>(t.Connection);
            // Key 60 matches the inserted list, so all three out values are filled.
            lista(t, 9, 1, "V", "PV", 60, out var entrega, out var cliente, out var nombre);
            Assert.Equal(Tuple.Create((DateTime?)new DateTime(2026, 12, 21), (int?)77, "Cliente"), Tuple.Create(entrega, cliente, nombre));
            // Key 61 matches no row, and all three out values come back null.
            lista(t, 9, 1, "V", "PV", 61, out entrega, out cliente, out nombre);
            Assert.Equal(Tuple.Create((DateTime?)null, (int?)null, (string)null), Tuple.Create(entrega, cliente, nombre));

            var parametro = Funcion.Crear<Cs_accspy_pkg__DAME_PARAMETRO>(t.Connection);
            Assert.Equal("valor", parametro(t, 9, 1, "P", "defecto"));
            // A parameter name with no row returns the default that was passed in.
            Assert.Equal("defecto", parametro(t, 9, 1, "Q", "defecto"));
            // Creating the delegate again with the default configuration returns the very same
            // delegate instance.
            Assert.Same(parametro, Funcion.Crear<Cs_accspy_pkg__DAME_PARAMETRO>(t.Connection, Funcion.Config.Predeterminada));

            // The server's SIGNAL text becomes the exception's Message unchanged.
            var error = Assert.ThrowsAny<Exception>(() => Funcion.Crear<PRUEBA_ERROR>(t.Connection)(t, "no se puede"));
            Assert.Equal("no se puede", error.Message);
            // The error appears only when ToArray reads the third row, and it is wrapped in
            // DalrazoException, which carries the routine's name.
            var lectura = Assert.Throws<DalrazoException>(() => Funcion.Crear<PRUEBA_FILAS>(t.Connection)(t, 2).ToArray());
            Assert.Equal("CS_ACCSPY_PKG.PRUEBA_FILAS", lectura.Funcion);
            Assert.Contains("fuera de rango", lectura.Message);
        });

        var traza = new Traza();
        // Trace.Listeners is process-wide, so the listener is removed in finally.
        Trace.Listeners.Add(traza);
        try
        {
            // With Traza set, the trace records the call with its arguments, followed by the
            // result column and each row.
            var conTraza = conexion.EjecutarConsulta(t => Funcion.Crear<PRUEBA_FILAS>(t.Connection, new Funcion.Config { Traza = true })(t, 5).Select(f => f.VALOR).ToArray());
            Assert.Equal(new int?[] { 1, 2, 3 }, conTraza);
            Assert.Contains(">>> CS_ACCSPY_PKG.PRUEBA_FILAS(5)", traza.Texto.ToString());
            // Carriage returns are stripped so that the comparison does not depend on the
            // line-ending convention.
            Assert.Contains("    VALOR\n    -----\n    1\n    2\n    3\n", traza.Texto.ToString().Replace("\r", ""));
            Assert.DoesNotContain("Sin trazas", traza.Texto.ToString());

            traza.Texto.Clear();
            // Without Traza, all three rows are still returned, but the trace holds only a "Sin
            // trazas" header and a closing line with empty parentheses.
            Assert.Equal(3, conexion.EjecutarConsulta(t => Funcion.Crear<PRUEBA_FILAS>(t.Connection)(t, 5).Count()));
            Assert.Contains(">>> Sin trazas", traza.Texto.ToString());
            Assert.DoesNotContain("    VALOR", traza.Texto.ToString());
            Assert.Contains("<<< CS_ACCSPY_PKG.PRUEBA_FILAS()", traza.Texto.ToString());
        }
        finally
        {
            Trace.Listeners.Remove(traza);
        }
    }
}
