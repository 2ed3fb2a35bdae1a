/*
 * Turns package rows into entities and moves quantities between database units and display units.
 * ConversorUnidades multiplies by a factor for the database (ABd) and divides by it for display
 * (AVisualizacion). It reads the factor through its own package only when first needed, then keeps
 * it. UtilidadesContexto builds converters on a context's package. The UtilidadesCs_accspy_pkg
 * wrappers call Cs_accspy_pkg and convert the quantities that come back. ObtenerArticulo and
 * ObtenerAlmacen keep only the first row they read.
 */
using System.Linq;
using Dalrazo.Datos.Entidades;
using Dalrazo.Rf.Objetos;

namespace Dalrazo.Datos
{
    /// <summary>
    /// Converts the quantities of an item's unit between the database and the display unit. The
    /// factor, database units per display unit, is read from the database the first time it is
    /// needed. A converter made with no item takes the item and unit of each row through Para.
    /// </summary>
    public class ConversorUnidades
    {
        /// <summary>
        /// The factor is read through this package, so that read runs in the transaction the
        /// converter was built on.
        /// </summary>
        readonly Cs_accspy_pkg paquete;
        readonly IGrupoEmpresas grupo;
        /// <summary>
        /// articulo and unidad are null for a converter built without an item. Reading its factor
        /// before calling Para would send nulls to DAME_FACTOR_CONVERSION.
        /// </summary>
        readonly string articulo;
        readonly string unidad;
        readonly string unidadesDeVisualizacion;
        /// <summary>
        /// The cached factor; null means it has not been read yet. Once set it never becomes null
        /// again, because of the ?? 1 below.
        /// </summary>
        decimal? factor;

        internal ConversorUnidades(Cs_accspy_pkg paquete, IGrupoEmpresas grupo, string articulo, string unidad, string unidadesDeVisualizacion)
        {
            this.paquete = paquete;
            this.grupo = grupo;
            this.articulo = articulo;
            this.unidad = unidad;
            this.unidadesDeVisualizacion = unidadesDeVisualizacion;
        }

        /// <summary>
        /// The new converter has an empty cache, so it reads its own factor.
        /// DAME_LINEAS_LISTAPREPARACION makes two per line, which means up to two factor reads per
        /// line.
        /// </summary>
        public ConversorUnidades Para(string articulo, string unidad)
        {
            return new ConversorUnidades(paquete, grupo, articulo, unidad, unidadesDeVisualizacion);
        }

        decimal Factor
        {
            get
            {
                // A factor the database leaves null becomes 1, so the quantities pass through
                // unchanged. It is cached like any other factor, and later conversions do not
                // query again.
                if (factor == null)
                    factor = paquete.DAME_FACTOR_CONVERSION(grupo.Codigo, articulo, unidad, unidadesDeVisualizacion) ?? 1;
                return factor.Value;
            }
        }

        public decimal? ABd(decimal? valor)
        {
            // For example, with a factor of 12, 3 becomes 36. A null valor gives null, but the
            // lifted * still evaluates Factor, so the database read happens anyway.
            return valor * Factor;
        }

        public decimal? AVisualizacion(decimal? valor)
        {
            // For example, with a factor of 12, 36 becomes 3. A null valor gives null, after
            // Factor has still been read. A factor of 0 makes the decimal division throw
            // DivideByZeroException.
            return valor / Factor;
        }
    }

    public static class UtilidadesContexto
    {
        public static ConversorUnidades ObtenerConversor(IContexto contexto, IGrupoEmpresas grupo, Articulo articulo, string unidad, string unidadesDeVisualizacion)
        {
            // Only articulo.Codigo is kept. The package is the context's, so the factor read runs
            // inside that query.
            return new ConversorUnidades(contexto.Cs_accspy_pkg, grupo, articulo.Codigo, unidad, unidadesDeVisualizacion);
        }

        public static ConversorUnidades ObtenerConversor(IContexto contexto, IGrupoEmpresas grupo, string unidadesDeVisualizacion)
        {
            // Item and unit stay null. Para fills them in for each row, as
            // DAME_LINEAS_LISTAPREPARACION does.
            return new ConversorUnidades(contexto.Cs_accspy_pkg, grupo, null, null, unidadesDeVisualizacion);
        }
    }

    public static class UtilidadesParametroDalrazo
    {
        /// <summary>
        /// The company's value of the parameter, or valorPorDefecto when it has none.
        /// </summary>
        public static ParametroDalrazo ObtenerParametroDalrazo(IContexto contexto, string nombre, IEmpresa empresa, string valorPorDefecto)
        {
            // empresa.Grupo must not be null. The package's answer is wrapped unchanged.
            return new ParametroDalrazo(contexto.Cs_accspy_pkg.DAME_PARAMETRO(empresa.Grupo.Codigo, empresa.Codigo, nombre, valorPorDefecto));
        }
    }

    public static class UtilidadesArticulo
    {
        /// <exception cref="DalrazoException">When the group has no item with that code.</exception>
        public static Articulo ObtenerArticulo(IContexto contexto, IGrupoEmpresas grupo, string codigo)
        {
            // Only the first row is used; any further rows are ignored.
            var fila = contexto.Cs_accspy_pkg.DAME_ARTICULO(grupo.Codigo, codigo).FirstOrDefault();
            if (fila == null)
                throw new DalrazoException(string.Format(Mensajes.ErrorArticuloNoEncontrado, codigo), "CS_ACCSPY_PKG.DAME_ARTICULO");
            // Only an exact "S" counts as true; "s", "N" or null all give false.
            return new Articulo(fila.GAART_COD, fila.GAUNITIP_UNI1, fila.GAUNITIP_UNI2, fila.CONTROL_LOTES == "S", fila.CONTROL_UBICACIONES == "S");
        }
    }

    public static class UtilidadesAlmacen
    {
        /// <summary>
        /// The group's warehouse with that code, or null.
        /// </summary>
        public static Almacen ObtenerAlmacen(IContexto contexto, IGrupoEmpresas grupo, string codigo)
        {
            // Passing a null item and TIPO "A" looks the warehouse up by its code alone. When no
            // row matches, FirstOrDefault returns null.
            return contexto.Cs_accspy_pkg.DAME_ALMACENES_ARTICULO(grupo.Codigo, null, "A", codigo)
                .Select(fila => new Almacen(fila.GAALMNOM_COD, fila.GAALMNOM_DESCRIP))
                .FirstOrDefault();
        }
    }

    /// <summary>
    /// Calls of the package whose quantities come back in display units.
    /// </summary>
    public static class UtilidadesCs_accspy_pkg
    {
        public static void DAME_EXISTENCIAS_ALMACEN(Cs_accspy_pkg s, ConversorUnidades conversor1, ConversorUnidades conversor2,
            int CodigoGrupo, string GAART_COD, string GAALMNOM_COD, out decimal? CANTIDAD1, out decimal? CANTIDAD2)
        {
            // The values are read in database units, then each is divided by its own converter's
            // factor.
            s.DAME_EXISTENCIAS_ALMACEN(CodigoGrupo, GAART_COD, GAALMNOM_COD, out CANTIDAD1, out CANTIDAD2);
            CANTIDAD1 = conversor1.AVisualizacion(CANTIDAD1);
            CANTIDAD2 = conversor2.AVisualizacion(CANTIDAD2);
        }

        public static void DAME_EXISTENCIAS_LOTE(Cs_accspy_pkg s, ConversorUnidades conversor1, ConversorUnidades conversor2,
            int CodigoGrupo, string GAART_COD, string GAALMNOM_COD, string LOTE, string GAUBIC_COD, out decimal? CANTIDAD1, out decimal? CANTIDAD2)
        {
            s.DAME_EXISTENCIAS_LOTE(CodigoGrupo, GAART_COD, GAALMNOM_COD, LOTE, GAUBIC_COD, out CANTIDAD1, out CANTIDAD2);
            CANTIDAD1 = conversor1.AVisualizacion(CANTIDAD1);
            CANTIDAD2 = conversor2.AVisualizacion(CANTIDAD2);
        }

        /// <summary>
        /// Each line's quantities are converted with the item and unit of the line.
        /// </summary>
        public static Cs_accspy_pkg__DAME_LINEAS_LISTAPREPARACION_RES[] DAME_LINEAS_LISTAPREPARACION(Cs_accspy_pkg s, ConversorUnidades conversor,
            int CodigoGrupo, int CodigoEmpresa, string CodigoDoc, string PedTipo, int NPedido)
        {
            // Each row gets two converters built with Para, for its item with GAUNITIP_UNI1 and
            // with GAUNITIP_UNI2. ToArray builds every LineaConvertida now, so the factor reads
            // happen during this call.
            return s.DAME_LINEAS_LISTAPREPARACION(CodigoGrupo, CodigoEmpresa, CodigoDoc, PedTipo, NPedido)
                .Select(l => new LineaConvertida(l, conversor.Para(l.GAART_COD, l.GAUNITIP_UNI1), conversor.Para(l.GAART_COD, l.GAUNITIP_UNI2)))
                .ToArray();
        }

        public static Cs_accspy_pkg__DAME_UBICACIONES_LOTES_RES[] DAME_UBICACIONES_LOTES(Cs_accspy_pkg s,
            ConversorUnidades conversorIndiceDeDisponibilidad1, ConversorUnidades conversorIndiceDeDisponibilidad2,
            int CodigoGrupo, string GAART_COD, string GAALMNOM_COD, string LOTE)
        {
            // The same two converters serve every row, so each factor is read at most once however
            // many rows there are. Para is not called, so the caller's converters must already
            // have an item and unit.
            return s.DAME_UBICACIONES_LOTES(CodigoGrupo, GAART_COD, GAALMNOM_COD, LOTE)
                .Select(u => new UbicacionLoteConvertida(u, conversorIndiceDeDisponibilidad1, conversorIndiceDeDisponibilidad2))
                .ToArray();
        }

        /// <summary>A row with its quantities already in display units.</summary>
        sealed class LineaConvertida : Cs_accspy_pkg__DAME_LINEAS_LISTAPREPARACION_RES
        {
            /// <summary>
            /// The wrapped row; every member except the four quantities reads through it.
            /// </summary>
            readonly Cs_accspy_pkg__DAME_LINEAS_LISTAPREPARACION_RES l;

            /// <summary>
            /// Converting here in the constructor means each line's factor reads happen once, while
            /// the array is built. C_PREP1 and C_CONF1 share conversor1, so its factor is read once
            /// and reused.
            /// </summary>
            public LineaConvertida(Cs_accspy_pkg__DAME_LINEAS_LISTAPREPARACION_RES l, ConversorUnidades conversor1, ConversorUnidades conversor2)
            {
                this.l = l;
                C_PREP1 = conversor1.AVisualizacion(l.C_PREP1);
                C_PREP2 = conversor2.AVisualizacion(l.C_PREP2);
                C_CONF1 = conversor1.AVisualizacion(l.C_CONF1);
                C_CONF2 = conversor2.AVisualizacion(l.C_CONF2);
            }

            public int? N_LIN => l.N_LIN;
            public string GAART_COD => l.GAART_COD;
            public string GAART_DESCRIP => l.GAART_DESCRIP;
            public string GAALMNOM_COD => l.GAALMNOM_COD;
            public string GGPEDTIP_COD => l.GGPEDTIP_COD;
            public int? N_PEDIDO => l.N_PEDIDO;
            public int? N_LIN_PED => l.N_LIN_PED;
            public decimal? C_PREP1 { get; }
            public decimal? C_PREP2 { get; }
            public decimal? C_CONF1 { get; }
            public decimal? C_CONF2 { get; }
            public string GAUNITIP_UNI1 => l.GAUNITIP_UNI1;
            public string GAUNITIP_UNI2 => l.GAUNITIP_UNI2;
        }

        sealed class UbicacionLoteConvertida : Cs_accspy_pkg__DAME_UBICACIONES_LOTES_RES
        {
            /// <summary>
            /// All four values are copied, and no reference to u is kept.
            /// </summary>
            public UbicacionLoteConvertida(Cs_accspy_pkg__DAME_UBICACIONES_LOTES_RES u, ConversorUnidades conversor1, ConversorUnidades conversor2)
            {
                GAUBIC_COD = u.GAUBIC_COD;
                LOTE = u.LOTE;
                CANTIDAD1 = conversor1.AVisualizacion(u.CANTIDAD1);
                CANTIDAD2 = conversor2.AVisualizacion(u.CANTIDAD2);
            }

            public string GAUBIC_COD { get; }
            public string LOTE { get; }
            public decimal? CANTIDAD1 { get; }
            public decimal? CANTIDAD2 { get; }
        }
    }
}
