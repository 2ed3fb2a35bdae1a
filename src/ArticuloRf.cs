/*
 * Resolves an article from a code by first decoding it with DAME_CODIGO_REAL, and falls back to
 * the raw code if anything throws.
 */
using System;

using Dalrazo.Datos;
using Dalrazo.Datos.Entidades;

namespace Dalrazo.Rf
{
    public static class ArticuloRf
    {
        [Obsolete("Usa IContexto.ObtenerArticulo en lugar de ObtenerEAN13")]
        public static Articulo ObtenerEAN13(IConector conector, IGrupoEmpresas grupo, string codigo, string codificaciones)
        {
            if (conector == null) throw new ArgumentNullException("conector");
            // Runs the IContexto overload inside conector.Ejecutar and returns its result.
            return conector.Ejecutar<Articulo>(
                contexto => ObtenerEAN13(contexto, grupo, codigo, codificaciones)
            );
        }

        [Obsolete("Usa IContexto.ObtenerArticulo en lugar de ObtenerEAN13")]
        public static Articulo ObtenerEAN13(IContexto contexto, IGrupoEmpresas grupo, string codigo, string codificaciones)
        {
            if (contexto == null) throw new ArgumentNullException("contexto");
            if (grupo == null) throw new ArgumentNullException("grupo");

            Articulo art;
            // The catch covers both the decode and the first lookup, so a failure in either
            // retries the lookup once with the undecoded codigo; an exception from that retry
            // propagates to the caller.
            try
            {
                // Decoding uses the current time and the caller's codificaciones.
                string decodificado = contexto.Cs_accspy_pkg.DAME_CODIGO_REAL(
                    grupo.Codigo,
                    codigo,
                    DateTime.Now,
                    codificaciones,
                    null,
                    null);

                art = UtilidadesArticulo.ObtenerArticulo(contexto, grupo, decodificado);
            }
            catch
            {
                art = UtilidadesArticulo.ObtenerArticulo(contexto, grupo, codigo);
            }
            return art;
        }
    }
}
