/*
 * Loads a preparation list with its header, lines and per-line stock details through the
 * procedures of Cs_accspy_pkg. The existence check runs first; only on an "S" answer are the
 * header, the display-unit parameter and the lines read, and each line's article decides whether
 * its stock comes as one warehouse total or as one entry per location and lot. Every line is built
 * with DetalleUbicacionVentas details, so its available stock already nets out picked quantities.
 * The generic base only holds the header and the line array.
 */
using Dalrazo.Datos;
using Dalrazo.Datos.Entidades;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Dalrazo.Rf.Objetos
{
    #region ObjetoEntidad

    public class ListaPreparacion<TLineas>
    {
        string tipo;
        int numero;
        DateTime? fecha;
        int? codigoCliente;
        string nombreCliente;

        TLineas[] lineas;

        public string Tipo { get { return tipo; } }
        public int Numero { get { return numero; } }
        public DateTime? Fecha { get { return fecha; } }
        public int? CodigoCliente { get { return codigoCliente; } }
        public string NombreCliente { get { return nombreCliente; } }
        public TLineas[] Lineas { get { return lineas; } }
        public ListaPreparacion(
            string tipo,
            int numero,
            DateTime? fecha,
            int? codigoCliente,
            string nombreCliente,
            TLineas[] lineas)
        {
            // tipo and lineas are required; fecha, codigoCliente and nombreCliente may be null.
            if (tipo == null) throw new ArgumentNullException("tipo");
            if (numero.ToString() == null) throw new ArgumentNullException("numero");
            if (lineas == null) throw new ArgumentNullException("lineas");

            this.tipo = tipo;
            this.numero = numero;
            this.fecha = fecha;
            this.codigoCliente = codigoCliente;
            this.nombreCliente = nombreCliente;
            this.lineas = lineas;
        }
    }

    #endregion

    /// <summary>
    /// Fixes the line type to LineaPreparacion and adds the loaders.
    /// </summary>
    public class ListaPreparacion : ListaPreparacion<LineaPreparacion>
    {
        public ListaPreparacion(
            string tipo,
            int numero,
            DateTime? fecha,
            int? codigoCliente,
            string nombreCliente,
            LineaPreparacion[] lineas)
            : base(tipo, numero, fecha, codigoCliente, nombreCliente, lineas)
        {
        }

        #region Obtencion

        /// <summary>
        /// Wraps the IContexto overload in a Consulta and hands it to conector.Ejecutar, returning
        /// whatever that yields, including null when the list does not exist.
        /// </summary>
        public static ListaPreparacion Obtener(IConector conector, IEmpresa empresa, string tipo, int numero)
        {
            var q = new Consulta<IContexto, ListaPreparacion>(
                contexto => Obtener(contexto, empresa, tipo, numero));

            return conector.Ejecutar(q);
        }

        public static ListaPreparacion Obtener(IContexto contexto, IEmpresa empresa, string tipo, int numero)
        {
            var res = contexto.Cs_accspy_pkg.EXISTE_LISTA_PREPARACION_SN(
                CodigoGrupo: empresa.Grupo.Codigo,
                CodigoEmpresa: empresa.Codigo,
                CodigoDoc: "V",
                PedTipo: tipo,
                NPedido: numero);

            // Any answer other than "S", null included, skips all loading and returns null.
            if (res == "S")
            {
                DateTime? fecha;
                int? clienteCodigo;
                string clienteNombre;

                // The value of parameter SGA_GAUNITIP_VISUAL is passed to every conversor below as
                // its display-units argument.
                var unidades1 = UtilidadesParametroDalrazo.ObtenerParametroDalrazo(contexto, "SGA_GAUNITIP_VISUAL", empresa, "UNI1").Valor;

                // The header fields come back through out parameters; any of them may be null and
                // is stored as is.
                contexto.Cs_accspy_pkg.DAME_LISTAPREPARACION(
                    CodigoGrupo: empresa.Grupo.Codigo,
                    CodigoEmpresa: empresa.Codigo,
                    CodigoDoc: "V",
                    PedTipo: tipo,
                    NPedido: numero,
                    F_ENTREGA: out fecha,
                    GAENT_COD: out clienteCodigo,
                    GAENT_NOM: out clienteNombre);

                var lineas = new List<LineaPreparacion>();

                // This conversor is given to the line query; each line then gets its own two
                // conversors built from its article's first and second unit.
                var conversorGlobal = UtilidadesContexto.ObtenerConversor(contexto, empresa.Grupo, unidades1);

                foreach (var l in UtilidadesCs_accspy_pkg.DAME_LINEAS_LISTAPREPARACION(
                    contexto.Cs_accspy_pkg,
                    conversorGlobal,
                    empresa.Grupo.Codigo,
                    empresa.Codigo,
                    "V",
                    tipo,
                    numero))
                {
                    // C_PREP1, C_CONF1 and N_LIN must be present, since Value throws
                    // InvalidOperationException on null; missing second-unit values become 0, so
                    // Cantidad2 and CantidadConfirmada2 are never null for lines built here.
                    var cantidadPrep = new Cantidad(l.C_PREP1.Value);
                    var cantidad2Prep = new Cantidad(l.C_PREP2.GetValueOrDefault());
                    var cantidadConf = new Cantidad(l.C_CONF1.Value);
                    var cantidad2Conf = new Cantidad(l.C_CONF2.GetValueOrDefault());
                    var almacen = UtilidadesAlmacen.ObtenerAlmacen(contexto, empresa.Grupo, l.GAALMNOM_COD);
                    var articulo = UtilidadesArticulo.ObtenerArticulo(contexto, empresa.Grupo, l.GAART_COD);

                    var conversorLinea1 = UtilidadesContexto.ObtenerConversor(contexto, empresa.Grupo, articulo: articulo, unidad: articulo.PrimeraUnidad, unidadesDeVisualizacion: unidades1);
                    var conversorLinea2 = UtilidadesContexto.ObtenerConversor(contexto, empresa.Grupo, articulo: articulo, unidad: articulo.SegundaUnidad, unidadesDeVisualizacion: unidades1);

                    var detalles = new DetalleUbicaciones();

                    // Articles with neither lot nor location control get a single detail under
                    // Ubicacion.Asterisco and Lote.Asterisco holding the warehouse total; any
                    // other article gets one detail per location and lot row.
                    if (!articulo.TieneControlLotes && !articulo.TieneControlUbicaciones)
                    {
                        // Both out values are unwrapped with Value below, so a null from this call
                        // throws InvalidOperationException.
                        UtilidadesCs_accspy_pkg.DAME_EXISTENCIAS_ALMACEN(
                            contexto.Cs_accspy_pkg,
                            conversorLinea1,
                            conversorLinea2,
                            empresa.Grupo.Codigo,
                            l.GAART_COD,
                            l.GAALMNOM_COD,
                            out decimal? disponible,
                            out decimal? disponible2);

                        DetalleUbicacionVentas detalle = new DetalleUbicacionVentas(
                            Ubicacion.Asterisco,
                            Lote.Asterisco,
                            disponible.Value,
                            disponible2.Value);

                        detalles.Add(detalle);
                    }
                    else
                    {
                        // Null quantities in a row become 0, so every detail starts with a defined
                        // stock in both units and 0 picked.
                        foreach (
                            var ubicacionLote in UtilidadesCs_accspy_pkg.DAME_UBICACIONES_LOTES(
                                s: contexto.Cs_accspy_pkg,
                                conversorIndiceDeDisponibilidad1: conversorLinea1,
                                conversorIndiceDeDisponibilidad2: conversorLinea2,
                                CodigoGrupo: empresa.Grupo.Codigo,
                                GAART_COD: l.GAART_COD,
                                GAALMNOM_COD: l.GAALMNOM_COD,
                                LOTE: null))
                        {
                            var ubicacion = Ubicacion.Crear(ubicacionLote.GAUBIC_COD);
                            var lote = Lote.Crear(ubicacionLote.LOTE);

                            DetalleUbicacionVentas detalle = new DetalleUbicacionVentas(
                                ubicacion,
                                lote,
                                ubicacionLote.CANTIDAD1 ?? 0,
                                ubicacionLote.CANTIDAD2 ?? 0);

                            detalles.Add(detalle);
                        }
                    }

                    // C_PREP1 becomes the line's Cantidad, the total to pick, and C_CONF1 its
                    // confirmed amount; the picked amount is left to the details, which all start
                    // at 0.
                    LineaPreparacion linea = new LineaPreparacion(
                        numero: l.N_LIN.Value,
                        articulo: articulo,
                        descripcion: l.GAART_DESCRIP,
                        pedTipo: l.GGPEDTIP_COD,
                        numPedido: l.N_PEDIDO,
                        numLinPedido: l.N_LIN_PED,
                        cantidad: cantidadPrep,
                        cantidad2: cantidad2Prep,
                        cantidadConfirmada: cantidadConf,
                        cantidadConfirmada2: cantidad2Conf,
                        unidadTipo1: l.GAUNITIP_UNI1,
                        unidadTipo2: l.GAUNITIP_UNI2,
                        almacen: almacen,
                        detalles: detalles);

                    lineas.Add(linea);
                }

                // Lines keep the order in which the line query returned them.
                return new ListaPreparacion(
                    tipo,
                    numero,
                    fecha,
                    clienteCodigo,
                    clienteNombre,
                    lineas.ToArray());
            }

            return null;
        }

        #endregion
    }
}
