namespace Dalrazo.Rf.Objetos {
    using System;
    using System.Data;
    using System.Diagnostics;
    
    /// <summary>
    /// Métodos de utilidad para las bases de datos.
    /// </summary>
    public static class UtilidadesBd {
        #region Delegados
        /// <summary>
        /// Permite encapsular sentencias transaccionales.
        /// </summary>
        /// <param name="p_transaccion">
        /// La transacción en la que se realiza la operación.
        /// </param>
        public delegate void Accion(IDbTransaction p_transaccion);
        
        /// <summary>
        /// Permite encapsular una consulta y un tipo de resultado.
        /// </summary>
        /// <param name="p_transaccion">
        /// La transacción en la que se realiza la operación.
        /// </param>
        public delegate TResultado Consulta<TResultado>(IDbTransaction p_transaccion);
        #endregion
    
        #region Métodos públicos de extensión
        /// <summary>
        /// Crea una nueva transacción sobre la conexión indicada. Dentro de esta transacción, se ejecutará la
        /// acción indicada por parámetro. Si sucede una excepción controlada por el <see cref="IDbTransaction"/>,
        /// se realizará un rollback para deshacer las modificaciones. Si no sucede ninguna excepción se realizará
        /// un commit. E commit hace permanentes los cambios realizados indicando que la transacción se ha
        /// completado con éxito.
        /// </summary>
        /// <param name="p_conexion">Una base de datos abierta.</param>
        /// <param name="p_accion">La acción a realizar dentro de la transacción.</param>
        /// <exception cref="ArgumentNullException">
        /// Cuando la conexión o la acción pasadas son nulas.
        /// </exception>
        public static void Ejecutar(
            this IDbConnection p_conexion,
            Accion p_accion) {
            // Both arguments are checked before the connection is touched, so a null argument
            // never opens a connection.
            if(p_conexion == null) throw new ArgumentNullException("p_conexion");
            if(p_accion == null) throw new ArgumentNullException("p_accion");
        
            // State is a set of flags, so Open is tested as a bit. A connection that is open and
            // also executing or fetching still counts as open.
            bool conexionPreviamenteAbierta = (p_conexion.State & ConnectionState.Open) == ConnectionState.Open;
            
            // Only a connection opened here is closed in the finally below. A connection the
            // caller opened stays open for the caller.
            if(!conexionPreviamenteAbierta) {
                Trace.WriteLine("Abriendo conexión con la base de datos...");
                p_conexion.Open();
            }
            try {
                Trace.WriteLine("Iniciando nueva transacción...");
                IDbTransaction transaccion = p_conexion.BeginTransaction();
                
                // Only the action is guarded. Any exception from it causes a rollback and is then
                // rethrown with its original stack trace.
                try {
                    // Ejecuta la acción dentro de la transacción.
                    p_accion(transaccion);
                } catch {
                    transaccion.Rollback();
                    Trace.WriteLine("Rollback! Se han deshecho los cambios!");
                    throw;
                }
                // Commit sits outside the inner try, so a failing commit is not followed by a
                // rollback here. Its exception goes straight on to the finally.
                transaccion.Commit();
                Trace.WriteLine("Commit! Se han hecho permanentes los cambios");
            } finally {
                if(!conexionPreviamenteAbierta) {
                    p_conexion.Close();
                    Trace.WriteLine("Se ha cerrado la conexión con la base de datos...");
                }
            }
        }
        
        /// <summary>
        /// Crea una nueva transacción sobre la conexión indicada y devuelve la consulta realizada.
        /// </summary>
        /// <param name="p_conexion">Una base de datos abierta.</param>
        /// <param name="p_consulta">El método devuelve la consulta realizada.</param>
        /// <exception cref="ArgumentNullException">
        /// Cuando el conexion o la consulta pasado son nulos.
        /// </exception>
        public static TResultado EjecutarConsulta<TResultado>(
            this IDbConnection p_conexion,
            Consulta<TResultado> p_consulta) {
            // This behaves the same as Ejecutar<TResultado>. The explicit type argument binds the
            // call to the overload that returns a value rather than the Accion one.
            return Ejecutar<TResultado>(p_conexion, p_consulta);
        }
        
        /// <summary>
        /// Crea una nueva transacción sobre la conexión indicada y devuelve la consulta realizada.
        /// </summary>
        /// <param name="p_conexion">Una base de datos abierta.</param>
        /// <param name="p_consulta">El método devuelve la consulta realizada.</param>
        /// <exception cref="ArgumentNullException">
        /// Cuando el conexion o la consulta pasado son nulos.
        /// </exception>
        public static TResultado Ejecutar<TResultado>(
            this IDbConnection p_conexion,
            Consulta<TResultado> p_consulta) {
            if(p_conexion == null) throw new ArgumentNullException("p_conexion");
            if(p_consulta == null) throw new ArgumentNullException("p_consulta");
            
            // Comprobamos si la conexión se ha pasado abierta o cerrada.
            bool conexionPreviamenteAbierta = (p_conexion.State & ConnectionState.Open) == ConnectionState.Open;
            
            // Si la conexión está cerrada, la abrimos.
            if(!conexionPreviamenteAbierta) {
                p_conexion.Open();
                Trace.WriteLine("Abriendo conexión con la base de datos...");
            }
            
            // This is declared outside the try so it can be returned after the finally. The catch
            // always rethrows, so the variable is assigned whenever the return is reached.
            TResultado resultado;
            try {
                IDbTransaction transaccion = p_conexion.BeginTransaction();
                Trace.WriteLine("Iniciando nueva transacción...");
                
                try {
                    // Ejecuta la acción dentro de la transacción.
                    resultado = p_consulta(transaccion);
                } catch {
                    transaccion.Rollback();
                    Trace.WriteLine("Rollback! Se han deshecho los cambios!");
                    throw;
                }
                transaccion.Commit();
                Trace.WriteLine("Commit! Se han hecho permanentes los cambios");
            } finally {
                // Si la conexión no estaba abierta, la cerramos ahora.
                if(!conexionPreviamenteAbierta) {
                    p_conexion.Close();
                    Trace.WriteLine("Se ha cerrado la conexión con la base de datos...");
                }
            }
            return resultado;
        }
        #endregion
    }
}
