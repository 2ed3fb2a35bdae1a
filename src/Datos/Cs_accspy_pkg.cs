/*
 * Declares the row shapes and delegate signatures of the CS_ACCSPY_PKG routines, and the class
 * that calls them over one transaction. Each public method of Cs_accspy_pkg builds a fresh
 * delegate of the matching type with Funcion.Crear, passes the held transaction as its first
 * argument and hands back the result. Routines that return rows are copied into arrays, so the
 * caller gets a finished list that can be walked more than once. Quantities sent to the database
 * go through a caller-supplied ConversorUnidades.ABd, one converter per unit. Quantities read back
 * are returned unchanged in database units; the wrappers in UtilidadesCs_accspy_pkg convert those.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dalrazo.Rf;
using Dalrazo.Rf.Objetos;

namespace Dalrazo.Datos
{
    #region Filas

    /// <summary>
    /// One warehouse row, with its code and description. It has the same members as the
    /// DAME_ALMACENES_ARTICULO row, but each routine's delegate declares its own row interface.
    /// </summary>
    public interface Cs_accspy_pkg__DAME_ALMACENES_INVENTARIO_RES
    {
        string GAALMNOM_COD { get; }
        string GAALMNOM_DESCRIP { get; }
    }

    /// <summary>
    /// UtilidadesAlmacen.ObtenerAlmacen reads this row with a null item and TIPO "A" and keeps only
    /// the first row.
    /// </summary>
    public interface Cs_accspy_pkg__DAME_ALMACENES_ARTICULO_RES
    {
        string GAALMNOM_COD { get; }
        string GAALMNOM_DESCRIP { get; }
    }

    /// <summary>
    /// One picking-list line. C_PREP1 and C_CONF1 are in unit GAUNITIP_UNI1, and C_PREP2 and
    /// C_CONF2 are in GAUNITIP_UNI2; UtilidadesCs_accspy_pkg pairs them that way. The quantities
    /// are in database units until LineaConvertida replaces them with display values.
    /// </summary>
    public interface Cs_accspy_pkg__DAME_LINEAS_LISTAPREPARACION_RES
    {
        int? N_LIN { get; }
        string GAART_COD { get; }
        string GAART_DESCRIP { get; }
        string GAALMNOM_COD { get; }
        string GGPEDTIP_COD { get; }
        int? N_PEDIDO { get; }
        int? N_LIN_PED { get; }
        decimal? C_PREP1 { get; }
        decimal? C_PREP2 { get; }
        decimal? C_CONF1 { get; }
        decimal? C_CONF2 { get; }
        string GAUNITIP_UNI1 { get; }
        string GAUNITIP_UNI2 { get; }
    }

    /// <summary>
    /// Stock of one location and lot pair, in database units; UbicacionLoteConvertida divides both
    /// quantities by its converters' factors.
    /// </summary>
    public interface Cs_accspy_pkg__DAME_UBICACIONES_LOTES_RES
    {
        string GAUBIC_COD { get; }
        string LOTE { get; }
        decimal? CANTIDAD1 { get; }
        decimal? CANTIDAD2 { get; }
    }

    /// <summary>
    /// UtilidadesArticulo.ObtenerArticulo reads CONTROL_LOTES and CONTROL_UBICACIONES as true only
    /// when they equal "S" exactly.
    /// </summary>
    public interface Cs_accspy_pkg__DAME_ARTICULO_RES
    {
        string GAART_COD { get; }
        string GAUNITIP_UNI1 { get; }
        string GAUNITIP_UNI2 { get; }
        string CONTROL_LOTES { get; }
        string CONTROL_UBICACIONES { get; }
    }

    #endregion

    #region Rutinas

    /// <summary>
    /// In each delegate below, Nombre holds the package routine it stands for, and the attribute on
    /// each parameter gives that parameter's database type and size. The IDbTransaction always
    /// comes first and carries no such attribute.
    /// </summary>
    [Nombre("CS_ACCSPY_PKG.DAME_ALMACENES_INVENTARIO")]
    public delegate IEnumerable<Cs_accspy_pkg__DAME_ALMACENES_INVENTARIO_RES> Cs_accspy_pkg__DAME_ALMACENES_INVENTARIO(IDbTransaction p_transaccion, [NUMBER(4)] int CodigoGrupo);

    [Nombre("CS_ACCSPY_PKG.DAME_ALMACENES_ARTICULO")]
    public delegate IEnumerable<Cs_accspy_pkg__DAME_ALMACENES_ARTICULO_RES> Cs_accspy_pkg__DAME_ALMACENES_ARTICULO(IDbTransaction p_transaccion, [NUMBER(4)] int CodigoGrupo, [VARCHAR2(20)] string GAART_COD, [VARCHAR2(1)] string TIPO, [VARCHAR2(10)] string GAALMNOM_COD);

    /// <summary>
    /// This routine returns nothing. Both quantities and FECHA are nullable, so a caller can leave
    /// them unset.
    /// </summary>
    [Nombre("CS_ACCSPY_PKG.ACTUALIZA_INVENTARIO")]
    public delegate void Cs_accspy_pkg__ACTUALIZA_INVENTARIO(IDbTransaction p_transaccion, [NUMBER(4)] int CodigoGrupo, [VARCHAR2(20)] string GAART_COD, [VARCHAR2(10)] string GAALMNOM_COD, [VARCHAR2(20)] string LOTE, [VARCHAR2(20)] string GAUBIC_COD, [NUMBER(18, 4)] decimal? CANTIDAD1, [NUMBER(18, 4)] decimal? CANTIDAD2, [DATE] DateTime? FECHA);

    /// <summary>
    /// The two out values are read from the routine and come back in database units.
    /// </summary>
    [Nombre("CS_ACCSPY_PKG.DAME_EXISTENCIAS_ALMACEN")]
    public delegate void Cs_accspy_pkg__DAME_EXISTENCIAS_ALMACEN(IDbTransaction p_transaccion, [NUMBER(4)] int CodigoGrupo, [VARCHAR2(20)] string GAART_COD, [VARCHAR2(10)] string GAALMNOM_COD, [NUMBER(18, 4)] out decimal? CANTIDAD1, [NUMBER(18, 4)] out decimal? CANTIDAD2);

    [Nombre("CS_ACCSPY_PKG.DAME_EXISTENCIAS_LOTE")]
    public delegate void Cs_accspy_pkg__DAME_EXISTENCIAS_LOTE(IDbTransaction p_transaccion, [NUMBER(4)] int CodigoGrupo, [VARCHAR2(20)] string GAART_COD, [VARCHAR2(10)] string GAALMNOM_COD, [VARCHAR2(20)] string LOTE, [VARCHAR2(20)] string GAUBIC_COD, [NUMBER(18, 4)] out decimal? CANTIDAD1, [NUMBER(18, 4)] out decimal? CANTIDAD2);

    /// <summary>
    /// The source and destination are each given as a warehouse, location and lot. One pair of
    /// quantities, one per unit, covers the whole move.
    /// </summary>
    [Nombre("CS_ACCSPY_PKG.CAMBIA_UBICACION_EMP")]
    public delegate void Cs_accspy_pkg__CAMBIA_UBICACION_EMP(IDbTransaction p_transaccion, [NUMBER(4)] int CodigoGrupo, [NUMBER(4)] int CodigoEmpresa, [VARCHAR2(20)] string GAART_COD,
        [VARCHAR2(10)] string ALMACEN_ORIGEN, [VARCHAR2(20)] string UBICACION_ORIGEN, [VARCHAR2(20)] string LOTE_ORIGEN,
        [VARCHAR2(10)] string ALMACEN_DESTINO, [VARCHAR2(20)] string UBICACION_DESTINO, [VARCHAR2(20)] string LOTE_DESTINO,
        [NUMBER(18, 4)] decimal? CANTIDAD1, [NUMBER(18, 4)] decimal? CANTIDAD2, [VARCHAR2(10)] string TIPO_MOVIMIENTO);

    [Nombre("CS_ACCSPY_PKG.INSERTA_MOVIMIENTO_INTERNO_EMP")]
    public delegate void Cs_accspy_pkg__INSERTA_MOVIMIENTO_INTERNO_EMP(IDbTransaction p_transaccion, [NUMBER(4)] int CodigoGrupo, [NUMBER(4)] int CodigoEmpresa, [VARCHAR2(20)] string GAART_COD,
        [VARCHAR2(10)] string GAALMNOM_COD, [VARCHAR2(20)] string GAUBIC_COD, [VARCHAR2(20)] string LOTE,
        [NUMBER(18, 4)] decimal? CANTIDAD1, [NUMBER(18, 4)] decimal? CANTIDAD2, [VARCHAR2(10)] string TIPO_MOVIMIENTO);

    /// <summary>
    /// The return attribute declares the result's database type, just as the parameter attributes
    /// do. Here the result is declared narrower, at 20 characters, than the CODIGO that goes in, at
    /// 40.
    /// </summary>
    [Nombre("CS_ACCSPY_PKG.DAME_CODIGO_REAL")]
    [return: VARCHAR2(20)]
    public delegate string Cs_accspy_pkg__DAME_CODIGO_REAL(IDbTransaction p_transaccion, [NUMBER(4)] int CodigoGrupo, [VARCHAR2(40)] string CODIGO, [DATE] DateTime FECHA, [VARCHAR2] string CODIFICACIONES, [NUMBER(8)] int? GAENT_COD, [VARCHAR2(1)] string GAENT_TIPO);

    /// <summary>
    /// The result is a one-character string, not a bool, so the caller must interpret its value.
    /// </summary>
    [Nombre("CS_ACCSPY_PKG.EXISTE_LISTA_PREPARACION_SN")]
    [return: VARCHAR2(1)]
    public delegate string Cs_accspy_pkg__EXISTE_LISTA_PREPARACION_SN(IDbTransaction p_transaccion, [NUMBER(4)] int CodigoGrupo, [NUMBER(4)] int CodigoEmpresa, [VARCHAR2(1)] string CodigoDoc, [VARCHAR2(4)] string PedTipo, [NUMBER(8)] int NPedido);

    /// <summary>
    /// The delivery date, entity code and entity name come back only through the out parameters.
    /// </summary>
    [Nombre("CS_ACCSPY_PKG.DAME_LISTAPREPARACION")]
    public delegate void Cs_accspy_pkg__DAME_LISTAPREPARACION(IDbTransaction p_transaccion, [NUMBER(4)] int CodigoGrupo, [NUMBER(4)] int CodigoEmpresa, [VARCHAR2(1)] string CodigoDoc, [VARCHAR2(4)] string PedTipo, [NUMBER(8)] int NPedido,
        [DATE] out DateTime? F_ENTREGA, [NUMBER(8)] out int? GAENT_COD, [VARCHAR2(60)] out string GAENT_NOM);

    [Nombre("CS_ACCSPY_PKG.DAME_LINEAS_LISTAPREPARACION")]
    public delegate IEnumerable<Cs_accspy_pkg__DAME_LINEAS_LISTAPREPARACION_RES> Cs_accspy_pkg__DAME_LINEAS_LISTAPREPARACION(IDbTransaction p_transaccion, [NUMBER(4)] int CodigoGrupo, [NUMBER(4)] int CodigoEmpresa, [VARCHAR2(1)] string CodigoDoc, [VARCHAR2(4)] string PedTipo, [NUMBER(8)] int NPedido);

    [Nombre("CS_ACCSPY_PKG.DAME_UBICACIONES_LOTES")]
    public delegate IEnumerable<Cs_accspy_pkg__DAME_UBICACIONES_LOTES_RES> Cs_accspy_pkg__DAME_UBICACIONES_LOTES(IDbTransaction p_transaccion, [NUMBER(4)] int CodigoGrupo, [VARCHAR2(20)] string GAART_COD, [VARCHAR2(10)] string GAALMNOM_COD, [VARCHAR2(20)] string LOTE);

    /// <summary>
    /// ObtenerArticulo uses only the first row this routine returns.
    /// </summary>
    [Nombre("CS_ACCSPY_PKG.DAME_ARTICULO")]
    public delegate IEnumerable<Cs_accspy_pkg__DAME_ARTICULO_RES> Cs_accspy_pkg__DAME_ARTICULO(IDbTransaction p_transaccion, [NUMBER(4)] int CodigoGrupo, [VARCHAR2(20)] string GAART_COD);

    [Nombre("CS_ACCSPY_PKG.DAME_PARAMETRO")]
    [return: VARCHAR2(100)]
    public delegate string Cs_accspy_pkg__DAME_PARAMETRO(IDbTransaction p_transaccion, [NUMBER(4)] int CodigoGrupo, [NUMBER(4)] int CodigoEmpresa, [VARCHAR2(40)] string NOMBRE, [VARCHAR2(100)] string VALOR_DEFECTO);

    /// <summary>
    /// The factor can come back null; ConversorUnidades then treats it as 1.
    /// </summary>
    [Nombre("CS_ACCSPY_PKG.DAME_FACTOR_CONVERSION")]
    [return: NUMBER(18, 6)]
    public delegate decimal? Cs_accspy_pkg__DAME_FACTOR_CONVERSION(IDbTransaction p_transaccion, [NUMBER(4)] int CodigoGrupo, [VARCHAR2(20)] string GAART_COD, [VARCHAR2(10)] string GAUNITIP_COD, [VARCHAR2(10)] string GAUNITIP_VISUAL);

    #endregion

    /// <summary>
    /// The ERP's package CS_ACCSPY_PKG, called in one transaction. Each routine is made from its
    /// delegate for the transaction's connection; the rows it returns are read before the call
    /// ends, and the quantities going in pass through the converters.
    /// </summary>
    public class Cs_accspy_pkg
    {
        /// <summary>
        /// Every routine receives this transaction as its first argument. Its Connection is what
        /// each delegate is built for.
        /// </summary>
        readonly IDbTransaction transaccion;

        public Cs_accspy_pkg(IDbTransaction transaccion)
        {
            // A null transaction is rejected here at construction, so it cannot surface later on
            // the first transaccion.Connection read.
            if (transaccion == null) throw new ArgumentNullException("transaccion");
            this.transaccion = transaccion;
        }

        /// <summary>
        /// T must be one of the delegate types in the Rutinas region. This class keeps nothing
        /// between calls, so every public method asks Funcion.Crear again.
        /// </summary>
        T Rutina<T>() where T : class
        {
            return Funcion.Crear<T>(transaccion.Connection);
        }

        public Cs_accspy_pkg__DAME_ALMACENES_INVENTARIO_RES[] DAME_ALMACENES_INVENTARIO(int CodigoGrupo)
        {
            // ToArray reads all the rows during this call, inside the query that Conector commits
            // when it ends.
            return Rutina<Cs_accspy_pkg__DAME_ALMACENES_INVENTARIO>()(transaccion, CodigoGrupo).ToArray();
        }

        public Cs_accspy_pkg__DAME_ALMACENES_ARTICULO_RES[] DAME_ALMACENES_ARTICULO(int CodigoGrupo, string GAART_COD, string TIPO, string GAALMNOM_COD)
        {
            return Rutina<Cs_accspy_pkg__DAME_ALMACENES_ARTICULO>()(transaccion, CodigoGrupo, GAART_COD, TIPO, GAALMNOM_COD).ToArray();
        }

        /// <summary>
        /// conversor1 scales CANTIDAD1 and conversor2 scales CANTIDAD2, each by its own unit's
        /// factor. For example, with a factor of 6, a CANTIDAD1 of 2 reaches the database as 12.
        /// Each converter reads its factor through the package it was made with.
        /// </summary>
        public void ACTUALIZA_INVENTARIO(ConversorUnidades conversor1, ConversorUnidades conversor2, int CodigoGrupo, string GAART_COD, string GAALMNOM_COD, string LOTE, string GAUBIC_COD, Cantidad CANTIDAD1, Cantidad? CANTIDAD2, DateTime? FECHA)
        {
            Rutina<Cs_accspy_pkg__ACTUALIZA_INVENTARIO>()(transaccion, CodigoGrupo, GAART_COD, GAALMNOM_COD, LOTE, GAUBIC_COD, conversor1.ABd(CANTIDAD1), conversor2.ABd(CANTIDAD2), FECHA);
        }

        public void DAME_EXISTENCIAS_ALMACEN(int CodigoGrupo, string GAART_COD, string GAALMNOM_COD, out decimal? CANTIDAD1, out decimal? CANTIDAD2)
        {
            // No converter is applied here. UtilidadesCs_accspy_pkg.DAME_EXISTENCIAS_ALMACEN calls
            // this method and then turns both values into display units.
            Rutina<Cs_accspy_pkg__DAME_EXISTENCIAS_ALMACEN>()(transaccion, CodigoGrupo, GAART_COD, GAALMNOM_COD, out CANTIDAD1, out CANTIDAD2);
        }

        public void DAME_EXISTENCIAS_LOTE(int CodigoGrupo, string GAART_COD, string GAALMNOM_COD, string LOTE, string GAUBIC_COD, out decimal? CANTIDAD1, out decimal? CANTIDAD2)
        {
            // This returns raw database units, like DAME_EXISTENCIAS_ALMACEN; the wrapper of the
            // same name in UtilidadesCs_accspy_pkg converts them.
            Rutina<Cs_accspy_pkg__DAME_EXISTENCIAS_LOTE>()(transaccion, CodigoGrupo, GAART_COD, GAALMNOM_COD, LOTE, GAUBIC_COD, out CANTIDAD1, out CANTIDAD2);
        }

        public void CAMBIA_UBICACION_EMP(ConversorUnidades conversor1, ConversorUnidades conversor2, int CodigoGrupo, int CodigoEmpresa, string GAART_COD,
            string ALMACEN_ORIGEN, string UBICACION_ORIGEN, string LOTE_ORIGEN, string ALMACEN_DESTINO, string UBICACION_DESTINO, string LOTE_DESTINO,
            Cantidad CANTIDAD1, Cantidad? CANTIDAD2, string TIPO_MOVIMIENTO)
        {
            // The same converted quantities apply to the source and the destination; there is one
            // converter per unit, not per side.
            Rutina<Cs_accspy_pkg__CAMBIA_UBICACION_EMP>()(transaccion, CodigoGrupo, CodigoEmpresa, GAART_COD, ALMACEN_ORIGEN, UBICACION_ORIGEN, LOTE_ORIGEN,
                ALMACEN_DESTINO, UBICACION_DESTINO, LOTE_DESTINO, conversor1.ABd(CANTIDAD1), conversor2.ABd(CANTIDAD2), TIPO_MOVIMIENTO);
        }

        public void INSERTA_MOVIMIENTO_INTERNO_EMP(ConversorUnidades conversor1, ConversorUnidades conversor2, int CodigoGrupo, int CodigoEmpresa, string GAART_COD,
            string GAALMNOM_COD, string GAUBIC_COD, string LOTE, Cantidad CANTIDAD1, Cantidad? CANTIDAD2, string TIPO_MOVIMIENTO)
        {
            // As in CAMBIA_UBICACION_EMP, the first quantity goes through conversor1 and the
            // second through conversor2 before the call.
            Rutina<Cs_accspy_pkg__INSERTA_MOVIMIENTO_INTERNO_EMP>()(transaccion, CodigoGrupo, CodigoEmpresa, GAART_COD, GAALMNOM_COD, GAUBIC_COD, LOTE,
                conversor1.ABd(CANTIDAD1), conversor2.ABd(CANTIDAD2), TIPO_MOVIMIENTO);
        }

        public string DAME_CODIGO_REAL(int CodigoGrupo, string CODIGO, DateTime FECHA, string CODIFICACIONES, int? GAENT_COD, string GAENT_TIPO)
        {
            // The result is passed through unchanged.
            return Rutina<Cs_accspy_pkg__DAME_CODIGO_REAL>()(transaccion, CodigoGrupo, CODIGO, FECHA, CODIFICACIONES, GAENT_COD, GAENT_TIPO);
        }

        public string EXISTE_LISTA_PREPARACION_SN(int CodigoGrupo, int CodigoEmpresa, string CodigoDoc, string PedTipo, int NPedido)
        {
            return Rutina<Cs_accspy_pkg__EXISTE_LISTA_PREPARACION_SN>()(transaccion, CodigoGrupo, CodigoEmpresa, CodigoDoc, PedTipo, NPedido);
        }

        public void DAME_LISTAPREPARACION(int CodigoGrupo, int CodigoEmpresa, string CodigoDoc, string PedTipo, int NPedido, out DateTime? F_ENTREGA, out int? GAENT_COD, out string GAENT_NOM)
        {
            // The delegate call assigns all three out parameters.
            Rutina<Cs_accspy_pkg__DAME_LISTAPREPARACION>()(transaccion, CodigoGrupo, CodigoEmpresa, CodigoDoc, PedTipo, NPedido, out F_ENTREGA, out GAENT_COD, out GAENT_NOM);
        }

        public Cs_accspy_pkg__DAME_LINEAS_LISTAPREPARACION_RES[] DAME_LINEAS_LISTAPREPARACION(int CodigoGrupo, int CodigoEmpresa, string CodigoDoc, string PedTipo, int NPedido)
        {
            // The rows are in database units. UtilidadesCs_accspy_pkg.DAME_LINEAS_LISTAPREPARACION
            // wraps each one with converters for that line's item and units.
            return Rutina<Cs_accspy_pkg__DAME_LINEAS_LISTAPREPARACION>()(transaccion, CodigoGrupo, CodigoEmpresa, CodigoDoc, PedTipo, NPedido).ToArray();
        }

        public Cs_accspy_pkg__DAME_UBICACIONES_LOTES_RES[] DAME_UBICACIONES_LOTES(int CodigoGrupo, string GAART_COD, string GAALMNOM_COD, string LOTE)
        {
            // The quantities are raw. The UtilidadesCs_accspy_pkg wrapper of the same name
            // converts them with the same two converters for every row.
            return Rutina<Cs_accspy_pkg__DAME_UBICACIONES_LOTES>()(transaccion, CodigoGrupo, GAART_COD, GAALMNOM_COD, LOTE).ToArray();
        }

        public Cs_accspy_pkg__DAME_ARTICULO_RES[] DAME_ARTICULO(int CodigoGrupo, string GAART_COD)
        {
            return Rutina<Cs_accspy_pkg__DAME_ARTICULO>()(transaccion, CodigoGrupo, GAART_COD).ToArray();
        }

        public string DAME_PARAMETRO(int CodigoGrupo, int CodigoEmpresa, string NOMBRE, string VALOR_DEFECTO)
        {
            // VALOR_DEFECTO is sent to the routine, and its answer is returned as it comes.
            // ObtenerParametroDalrazo wraps that answer without changing it.
            return Rutina<Cs_accspy_pkg__DAME_PARAMETRO>()(transaccion, CodigoGrupo, CodigoEmpresa, NOMBRE, VALOR_DEFECTO);
        }

        public decimal? DAME_FACTOR_CONVERSION(int CodigoGrupo, string GAART_COD, string GAUNITIP_COD, string GAUNITIP_VISUAL)
        {
            // ConversorUnidades.Factor is the only caller in this code; it reads the factor once
            // and replaces null with 1.
            return Rutina<Cs_accspy_pkg__DAME_FACTOR_CONVERSION>()(transaccion, CodigoGrupo, GAART_COD, GAUNITIP_COD, GAUNITIP_VISUAL);
        }
    }
}
