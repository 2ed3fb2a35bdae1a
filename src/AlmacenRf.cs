/*
 * Wraps Cs_accspy_pkg procedures for warehouse work: listing warehouses, reading and updating
 * stock counts, moving stock, and recording internal movements. Each stock method first checks its
 * required arguments. It then reads the SGA_GAUNITIP_VISUAL parameter for the company and builds
 * one conversor for the article's first unit and one for its second, both against that parameter's
 * Valor. Finally it calls a single procedure, sending null location and lot codes when neither is
 * given. Quantities travel as a required Cantidad plus an optional Cantidad?. Defining TRACE keeps
 * the Trace.WriteLine calls compiled in this file.
 */
#define TRACE
using System;
using System.Collections.Generic;

using Dalrazo.Datos;
using System.Diagnostics;
using Dalrazo.Datos.Entidades;

namespace Dalrazo.Rf
{
    public static class AlmacenRf
    {
        #region social

        /// <summary>
        /// Maps each row's GAALMNOM_COD and GAALMNOM_DESCRIP into an Almacen; an empty result gives
        /// an empty array.
        /// </summary>
        public static Almacen[] ObtenerAlmacenesInventario(IContexto contexto, IEmpresa empresa)
        {
            if (contexto == null) throw new ArgumentNullException("contexto");
            if (empresa == null) throw new ArgumentNullException("empresa");

            var resultado = new List<Almacen>();

            // Warehouses are looked up by the group's code, not the company's.
            var almacenes = contexto.Cs_accspy_pkg.DAME_ALMACENES_INVENTARIO(empresa.Grupo.Codigo);
            foreach (var almacen in almacenes)
            {
                var nuevoAlmacen = new Almacen(almacen.GAALMNOM_COD, almacen.GAALMNOM_DESCRIP);
                resultado.Add(nuevoAlmacen);
            }

            return resultado.ToArray();
        }

        /// <summary>
        /// Uses the same row mapping as ObtenerAlmacenesInventario, but from
        /// DAME_ALMACENES_ARTICULO filtered by the article's code with flag "T"; ObtenerAlmacenes
        /// calls the same procedure with no article and flag "A".
        /// </summary>
        public static Almacen[] ObtenerAlmacenesArticulo(IContexto contexto, IEmpresa empresa, Articulo articulo)
        {
            if (contexto == null) throw new ArgumentNullException("contexto");
            if (empresa == null) throw new ArgumentNullException("empresa");
            if (articulo == null) throw new ArgumentNullException("articulo");

            List<Almacen> almacenes = new List<Almacen>();

            Cs_accspy_pkg__DAME_ALMACENES_ARTICULO_RES[] res = contexto.Cs_accspy_pkg.DAME_ALMACENES_ARTICULO(
                empresa.Grupo.Codigo,
                articulo.Codigo,
                "T",
                null
            );

            foreach (Cs_accspy_pkg__DAME_ALMACENES_ARTICULO_RES reg in res)
            {
                Almacen nuevo = new Almacen(
                    reg.GAALMNOM_COD,
                    reg.GAALMNOM_DESCRIP
                );
                almacenes.Add(nuevo);
            }

            return almacenes.ToArray();
        }


        /// <summary>
        /// Sends a stock count to ACTUALIZA_INVENTARIO. With neither ubicacion nor lote, the count
        /// goes at warehouse level with null lot and location codes; otherwise both codes are read
        /// from the given objects.
        /// </summary>
        public static void ActualizarRecuentoExistencias(IContexto contexto, IEmpresa empresa, Almacen almacen, Ubicacion ubicacion, Lote lote, Articulo articulo, Cantidad cantidad, Cantidad? cantidad2)
        {
            if (contexto == null) throw new ArgumentNullException("contexto");
            if (empresa == null) throw new ArgumentNullException("empresa");
            if (almacen == null) throw new ArgumentNullException("almacen");
            if (articulo == null) throw new ArgumentNullException("articulo");

            if (ubicacion == null && lote == null)
            {
                Trace.WriteLine("******************(ubicacion == null && lote == null)**************************");
                // Both branches repeat the same unit setup, so a change to the parameter name or
                // the conversor arguments has to be made in each.
                var parametroDalrazo = UtilidadesParametroDalrazo.ObtenerParametroDalrazo(contexto, "SGA_GAUNITIP_VISUAL", empresa, "UNI1");
                string primeraUnidadTipoRef = parametroDalrazo.Valor;

                var conversor1 = UtilidadesContexto.ObtenerConversor(contexto, empresa.Grupo, articulo, articulo.PrimeraUnidad, primeraUnidadTipoRef);
                var conversor2 = UtilidadesContexto.ObtenerConversor(contexto, empresa.Grupo, articulo, articulo.SegundaUnidad, primeraUnidadTipoRef);

                contexto.Cs_accspy_pkg.ACTUALIZA_INVENTARIO(
                    conversor1,
                    conversor2,
                    empresa.Grupo.Codigo,
                    articulo.Codigo,
                    almacen.Codigo,
                    null,
                    null,
                    cantidad,
                    cantidad2,
                    null);
            }
            else
            {
                if (ubicacion != null) Trace.WriteLine("******************(ubicacion)**************************" + ubicacion.Codigo);
                if (lote != null) Trace.WriteLine("******************(lote)**************************" + lote.Codigo);
                var parametroDalrazo = UtilidadesParametroDalrazo.ObtenerParametroDalrazo(contexto, "SGA_GAUNITIP_VISUAL", empresa, "UNI1");
                string primeraUnidadTipoRef = parametroDalrazo.Valor;

                var conversor1 = UtilidadesContexto.ObtenerConversor(contexto, empresa.Grupo, articulo, articulo.PrimeraUnidad, primeraUnidadTipoRef);
                var conversor2 = UtilidadesContexto.ObtenerConversor(contexto, empresa.Grupo, articulo, articulo.SegundaUnidad, primeraUnidadTipoRef);

                contexto.Cs_accspy_pkg.ACTUALIZA_INVENTARIO(
                    conversor1,
                    conversor2,
                    empresa.Grupo.Codigo,
                    articulo.Codigo,
                    almacen.Codigo,
                    lote.Codigo,
                    ubicacion.Codigo,
                    cantidad,
                    cantidad2,
                    null);
            }
        }

        /// <summary>
        /// Picks DAME_EXISTENCIAS_ALMACEN when both ubicacion and lote are null and
        /// DAME_EXISTENCIAS_LOTE otherwise, then wraps the returned decimals in Cantidad values.
        /// </summary>
        public static void ObtenerExistencias(IContexto contexto, IEmpresa empresa, Almacen almacen, Ubicacion ubicacion, Lote lote, Articulo articulo, out Cantidad cantidad, out Cantidad? cantidad2)
        {
            if (contexto == null) throw new ArgumentNullException("contexto");
            if (empresa == null) throw new ArgumentNullException("empresa");
            if (almacen == null) throw new ArgumentNullException("almacen");
            if (articulo == null) throw new ArgumentNullException("articulo");

            decimal? cantidadNumerica, cantidad2Numerica;

            // The conversors are built before branching because both queries take them.
            var parametroDalrazo = UtilidadesParametroDalrazo.ObtenerParametroDalrazo(contexto, "SGA_GAUNITIP_VISUAL", empresa, "UNI1");
            string primeraUnidadTipoRef = parametroDalrazo.Valor;

            var conversor1 = UtilidadesContexto.ObtenerConversor(contexto, empresa.Grupo, articulo, articulo.PrimeraUnidad, primeraUnidadTipoRef);
            var conversor2 = UtilidadesContexto.ObtenerConversor(contexto, empresa.Grupo, articulo, articulo.SegundaUnidad, primeraUnidadTipoRef);

            if (ubicacion == null && lote == null)
            {
                UtilidadesCs_accspy_pkg.DAME_EXISTENCIAS_ALMACEN(contexto.Cs_accspy_pkg,
                    conversor1,
                    conversor2, empresa.Grupo.Codigo, articulo.Codigo, almacen.Codigo, out cantidadNumerica, out cantidad2Numerica);
            }
            else
            {
                UtilidadesCs_accspy_pkg.DAME_EXISTENCIAS_LOTE(contexto.Cs_accspy_pkg,
                            conversor1,
                    conversor2,
                    empresa.Grupo.Codigo, articulo.Codigo, almacen.Codigo, lote.Codigo, ubicacion.Codigo, out cantidadNumerica, out cantidad2Numerica);
            }
            // The first quantity has to come back non-null: .Value on an empty decimal? throws
            // InvalidOperationException. The second quantity stays null whenever the query returns
            // none.
            cantidad = new Cantidad(cantidadNumerica.Value);
            if (cantidad2Numerica.HasValue)
                cantidad2 = new Cantidad(cantidad2Numerica.Value);
            else
                cantidad2 = null;
        }

        /// <summary>
        /// Moves a quantity through CAMBIA_UBICACION_EMP, which, unlike the inventory calls, also
        /// receives the company code and a movement type.
        /// </summary>
        public static void CambiarUbicacion(IContexto contexto, IEmpresa empresa, Articulo articulo,
            Almacen almacenOrigen, Ubicacion ubicacionOrigen, Lote loteOrigen,
            Almacen almacenDestino, Ubicacion ubicacionDestino, Lote loteDestino,
            Cantidad cantidad, Cantidad? cantidad2, string tipoMovimientoTraspaso)
        {
            if (contexto == null) throw new ArgumentNullException("contexto");
            if (empresa == null) throw new ArgumentNullException("empresa");
            if (articulo == null) throw new ArgumentNullException("articulo");
            if (almacenOrigen == null) throw new ArgumentNullException("almacenOrigen");
            if (almacenDestino == null) throw new ArgumentNullException("almacenDestino");

            // Empty is rejected as well as null, before any database call is made.
            if (string.IsNullOrEmpty(tipoMovimientoTraspaso)) throw new ArgumentException("tipoMovimientoTraspaso no puede ser nulo ni vacio");

            var parametroDalrazo = UtilidadesParametroDalrazo.ObtenerParametroDalrazo(contexto, "SGA_GAUNITIP_VISUAL", empresa, "UNI1");
            string primeraUnidadTipoRef = parametroDalrazo.Valor;

            var conversor1 = UtilidadesContexto.ObtenerConversor(contexto, empresa.Grupo, articulo, articulo.PrimeraUnidad, primeraUnidadTipoRef);
            var conversor2 = UtilidadesContexto.ObtenerConversor(contexto, empresa.Grupo, articulo, articulo.SegundaUnidad, primeraUnidadTipoRef);

            // Only the origin side decides the branch. When ubicacionOrigen and loteOrigen are
            // both null, the destination location and lot are sent as null too, even if they were
            // supplied. Otherwise all four location and lot codes are read from the arguments.
            if (ubicacionOrigen == null && loteOrigen == null)
            {
                contexto.Cs_accspy_pkg.CAMBIA_UBICACION_EMP(
                    conversor1,
                    conversor2,
                    empresa.Grupo.Codigo,
                    empresa.Codigo,
                    articulo.Codigo,
                    almacenOrigen.Codigo, null, null,
                    almacenDestino.Codigo, null, null,
                    cantidad, cantidad2, tipoMovimientoTraspaso);
            }
            else
            {
                contexto.Cs_accspy_pkg.CAMBIA_UBICACION_EMP(
                    conversor1,
                    conversor2,
                    empresa.Grupo.Codigo,
                    empresa.Codigo,
                    articulo.Codigo,
                    almacenOrigen.Codigo, ubicacionOrigen.Codigo, loteOrigen.Codigo,
                    almacenDestino.Codigo, ubicacionDestino.Codigo, loteDestino.Codigo,
                    cantidad, cantidad2, tipoMovimientoTraspaso);
            }
        }

        /// <summary>
        /// Records an internal movement in one warehouse through INSERTA_MOVIMIENTO_INTERNO_EMP,
        /// using the same null-or-given rule for location and lot as the other stock methods.
        /// </summary>
        public static void InsertarMovimientoInterno(IContexto contexto, IEmpresa empresa, Articulo articulo,
            Almacen almacen, Ubicacion ubicacion, Lote lote,
            Cantidad cantidad, Cantidad? cantidad2,
            string tipoMovimiento)
        {
            if (contexto == null) throw new ArgumentNullException("contexto");
            if (empresa == null) throw new ArgumentNullException("empresa");
            // Unlike CambiarUbicacion, only null is rejected here, so an empty tipoMovimiento
            // reaches the procedure.
            if (tipoMovimiento == null) throw new ArgumentNullException("tipoMovimiento");
            if (articulo == null) throw new ArgumentNullException("articulo");
            if (almacen == null) throw new ArgumentNullException("almacen");

            var parametroDalrazo = UtilidadesParametroDalrazo.ObtenerParametroDalrazo(contexto, "SGA_GAUNITIP_VISUAL", empresa, "UNI1");
            string primeraUnidadTipoRef = parametroDalrazo.Valor;

            var conversor1 = UtilidadesContexto.ObtenerConversor(contexto, empresa.Grupo, articulo, articulo.PrimeraUnidad, primeraUnidadTipoRef);
            var conversor2 = UtilidadesContexto.ObtenerConversor(contexto, empresa.Grupo, articulo, articulo.SegundaUnidad, primeraUnidadTipoRef);

            if (ubicacion == null && lote == null)
            {
                contexto.Cs_accspy_pkg.INSERTA_MOVIMIENTO_INTERNO_EMP(
                    conversor1,
                    conversor2,
                    empresa.Grupo.Codigo,
                    empresa.Codigo,
                    articulo.Codigo,
                    almacen.Codigo, null, null, cantidad, cantidad2, tipoMovimiento);
            }
            else
            {
                contexto.Cs_accspy_pkg.INSERTA_MOVIMIENTO_INTERNO_EMP(
                    conversor1,
                    conversor2,
                    empresa.Grupo.Codigo,
                    empresa.Codigo,
                    articulo.Codigo,
                    almacen.Codigo, ubicacion.Codigo, lote.Codigo, cantidad, cantidad2, tipoMovimiento);
            }
        }
        #endregion

        /// <summary>
        /// Lists the group's warehouses by calling DAME_ALMACENES_ARTICULO with no article code and
        /// flag "A"; rows are mapped as in the other listing methods.
        /// </summary>
        public static Almacen[] ObtenerAlmacenes(IContexto contexto, IEmpresa empresa)
        {
            if (contexto == null) throw new ArgumentNullException("contexto");
            if (empresa == null) throw new ArgumentNullException("empresa");

            var resultado = new List<Almacen>();

            var almacenes = contexto.Cs_accspy_pkg.DAME_ALMACENES_ARTICULO(empresa.Grupo.Codigo, null, "A", null);
            foreach (var almacen in almacenes)
            {
                var nuevoAlmacen = new Almacen(almacen.GAALMNOM_COD, almacen.GAALMNOM_DESCRIP);
                resultado.Add(nuevoAlmacen);
            }

            return resultado.ToArray();
        }
    }
}
