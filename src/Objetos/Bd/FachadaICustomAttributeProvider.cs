namespace Dalrazo.Rf.Objetos.Bd {
    using System.Linq;
    using System.Reflection;
    
    /// <summary>
    /// Decorador para <see cref="ICustomAttributeProvider"/>.
    /// </summary>
    internal class FachadaICustomAttributeProvider : IDecorable {
        private ICustomAttributeProvider atributos;
    
        /// <summary>
        /// Crea un nuevo <see cref="FachadaICustomAttributeProvider"/>.
        /// </summary>
        /// <param name="p_atributos">El proveedor de atributos.</param>
        public FachadaICustomAttributeProvider(ICustomAttributeProvider p_atributos) {
            atributos = p_atributos;
        }
        
        /// <summary>
        /// Devuelve el atributo de la decoración si tiene.
        /// </summary>
        /// <typeparam name="T">
        /// El tipo de atributo que debe devolver.
        /// </typeparam>
        public T ObtenerAtributo<T>() {
            // Inherited attributes are ignored. The result is null when the attribute is absent,
            // and SingleOrDefault throws InvalidOperationException when it appears more than once.
            object atributo = atributos.GetCustomAttributes(typeof(T), false).SingleOrDefault();
            return (T)atributo;
        }
    }
}
