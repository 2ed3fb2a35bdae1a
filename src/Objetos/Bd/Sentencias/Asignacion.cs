namespace Dalrazo.Rf.Objetos.Bd.Sentencias {
    using System.Reflection.Emit;
    using Expresiones;

    /// <summary>
    /// Representa una asignación a una variable
    /// </summary>
    internal class Asignacion : ISentencia {
        private IAsignable asignable;
        private IExpresion valor;
        
        /// <summary>
        /// Crea una nueva instancia de la clase <see cref="Asignacion"/>.
        /// </summary>
        /// <param name="p_asignable">La expresión a la que realizar la asignación.</param>
        /// <param name="p_valor">El valor que se asigna.</param>
        public Asignacion(IAsignable p_asignable, IExpresion p_valor) {
            this.asignable = p_asignable;
            this.valor = p_valor;
        }
        
        /// <summary>
        /// Genera el código necesario para realizar la asignación.
        /// </summary>
        /// <param name="p_codigo">El generador de código en IL.</param>
        public void Generar(ILGenerator p_codigo) {
            // Emission is delegated to the target, which decides when any receiver and the value
            // are loaded.
            asignable.Establecer(valor, p_codigo);
        }
    }
}
