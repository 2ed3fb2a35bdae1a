namespace Dalrazo.Rf.Objetos.Bd {
    using System;
    using System.Reflection;
    using System.Reflection.Emit;
    using Expresiones;
    using Sentencias;

    /// <summary>
    /// Describes a constructor whose IL is produced only when Generar is called for the owning
    /// type.
    /// </summary>
    internal class Constructor {
        public ConstructorBuilder builder;
        
        private MethodAttributes atributos;
        private CallingConventions convencionLlamada;
        
        /// <summary>
        /// La sentencia que compone el cuerpo del método que define este constructor.
        /// </summary>
        private Func<This, ISentencia> cuerpo;
        
        /// <summary>
        /// El tipo de resultado de este constructor, que debe ser el tipo que genera.
        /// </summary>
        public Type Resultado { get; set; }
        
        /// <summary>
        /// Los tipos de parámetros que recibirá este constructor(cuando la instancia sea creada).
        /// </summary>
        public Type[] Parametros { get; private set; }
        
        /// <summary>
        /// Crea un nuevo contructor.
        /// </summary>
        /// <param name="p_atributos">
        /// Los atributos del constructor.
        /// </param>
        /// <param name="p_convencionLlamada">
        /// La convención de llamada del constructor.
        /// </param>
        /// <param name="p_resultado">
        /// El tipo del resultado de este constructor.
        /// </param>
        /// <param name="p_parametros">
        /// Los parámetros que recibirá este constructor(cuando la instancia es creada).
        /// </param>
        /// <param name="p_cuerpo">
        /// La sentencia que compone el cuerpo del método que define este constructor.
        /// </param>
        public Constructor(
            MethodAttributes p_atributos,
            CallingConventions p_convencionLlamada,
            Type p_resultado,
            Type[] p_parametros,
            Func<This, ISentencia> p_cuerpo) {
            this.atributos = p_atributos;
            this.convencionLlamada = p_convencionLlamada;
            // Resultado is kept for callers but is not passed to DefineConstructor, because a
            // constructor always belongs to the type being built.
            this.Resultado = p_resultado;
            this.Parametros = p_parametros;
            this.cuerpo = p_cuerpo;
        }
        
        /// <summary>
        /// Define un constructor en el <see cref="TypeBuilder"/> pasado.
        /// </summary>
        /// <param name="p_tipo">
        /// El tipo en el que se incorporará el constructor.
        /// </param>
        /// <returns>
        /// Devuelve el constructor definido.
        /// </returns>
        public ConstructorBuilder Generar(TypeBuilder p_tipo) {
            this.builder = p_tipo.DefineConstructor(
                this.atributos,
                this.convencionLlamada,
                this.Parametros);

            ILGenerator code = builder.GetILGenerator();
            
            // The body receives the This of the type being built, so it can load the new instance
            // and its fields.
            This this_ = Expresion.This(p_tipo);
            ISentencia sentencia = this.cuerpo(this_);
            // All of the IL comes from the statement and nothing is appended here, so the
            // statement must end with its own return.
            sentencia.Generar(code);
            return builder;
        }
    }
}
