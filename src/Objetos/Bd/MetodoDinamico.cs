namespace Dalrazo.Rf.Objetos.Bd {
    using System;
    using System.Reflection;
    using System.Reflection.Emit;
    using System.Linq;
    using Expresiones;
    using Sentencias;
    
    /// <summary>
    /// Clase que representa a un método dinámico.
    /// </summary>
    internal class MetodoDinamico : IDecorable {
        /// <summary>
        /// El <see cref="MethodInfo"/> de origen del método dinámico(opcional).
        /// </summary>
        private readonly MethodInfo info;
        
        /// <summary>
        /// La sentencia que compone el código del método dinámico.
        /// </summary>
        private readonly Func<This, ISentencia> cuerpo;
        
        /// <summary>
        /// Crea una nueva instancia de <see cref="MetodoDinamico"/>.
        /// </summary>
        /// <param name="p_info">
        /// El <see cref="MethodInfo"/> del método.
        /// </param>
        /// <param name="p_cuerpo">
        /// El sentencia que conforma el método constructor.
        /// </param>
        public MetodoDinamico(MethodInfo p_info, Func<This, ISentencia> p_cuerpo) {
            info = p_info;
            cuerpo = p_cuerpo;
        }
        
        /// <summary>
        /// Devuelve el atributo de la decoración.
        /// </summary>
        /// <typeparam name="T">El tipo de atributo que debe devolver.</typeparam>
        public T ObtenerAtributo<T>() {
            // Only attributes declared directly on info count. A missing attribute gives null, and
            // a duplicate makes SingleOrDefault throw.
            object atributo = info.GetCustomAttributes(typeof(T), false).SingleOrDefault();
            return (T)atributo;
        }
        
        /// <summary>
        /// Genera el método dinámico.
        /// </summary>
        /// <remarks>
        /// Este método genera el <see cref="DynamicMethod"/> que compone la clase de datos.
        /// </remarks>
        public DynamicMethod Generar() {
            Type[] argumentos = this.info.GetParameters().Select(p_info => p_info.ParameterType).ToArray();
            // The signature copies the source MethodInfo, so the delegate type passed to
            // GenerarDelegado must match its parameters and return type. The owner is
            // MetodoDinamico with visibility checks on.
            DynamicMethod metodo = new DynamicMethod(
                this.info.Name,
                info.ReturnType,
                argumentos,
                typeof(MetodoDinamico),
                skipVisibility: false);
            // Parameter positions start at 1, because position 0 refers to the return value.
            int numeroParametro = 1;
            foreach (ParameterInfo parametro in this.info.GetParameters()) {
                metodo.DefineParameter(
                    numeroParametro,
                    (parametro.IsIn ? ParameterAttributes.In : ParameterAttributes.None) |
                    (parametro.IsOut ? ParameterAttributes.Out : ParameterAttributes.None),
                    parametro.Name);
                ++numeroParametro;
            }
            
            ILGenerator code = metodo.GetILGenerator();
            // A dynamic method belongs to no generated type, so the body receives a null This and
            // must not use it.
            ISentencia sentencia = this.cuerpo(null);
            sentencia.Generar(code);
            return metodo;
        }
        
        public Delegate GenerarDelegado(Type p_tipo) {
            DynamicMethod metodo = Generar();
            return metodo.CreateDelegate(p_tipo);
        }
    }
}
