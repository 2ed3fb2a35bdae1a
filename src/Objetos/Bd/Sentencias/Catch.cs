namespace Dalrazo.Rf.Objetos.Bd.Sentencias {
    using System.Reflection.Emit;
    using Expresiones;

    /// <summary>
    /// Representa un bloque catch.
    /// De manera genérica describe un punto de entrada desde una sentencia try.
    /// </summary>
    internal class Catch : ISentencia {
        private Excepcion excepcion;
        private ISentencia cuerpo;
        
        /// <summary>
        /// Crea una nueva instancia de sentencia <see cref="Catch"/>.
        /// </summary>
        /// <param name="p_excepcion">
        /// El nombre de la variable que contendrá a la excepción capturada.
        /// </param>
        /// <param name="p_cuerpo">La sentencia que representa el cuerpo del bloque.
        /// </param>
        public Catch(Excepcion p_excepcion, ISentencia p_cuerpo) {
            this.excepcion = p_excepcion;
            this.cuerpo = p_cuerpo;
        }
        
        /// <summary>
        /// Genera el código necesario para realizar este bloque.
        /// </summary>
        /// <param name="p_codigo">El generador de código en IL.</param>
        public void Generar(ILGenerator p_codigo) {
            // BeginCatchBlock leaves the caught exception on the stack, so the variable must be
            // initialized before the body emits anything else.
            p_codigo.BeginCatchBlock(this.excepcion.Tipo);
            this.excepcion.Inicializar(p_codigo);
            this.cuerpo.Generar(p_codigo);
        }
    }
}
