namespace Dalrazo.Rf.Objetos.Bd {
    using Expresiones;
    using Sentencias;
    
    /// <summary>
    /// Extension that adapts a reflection attribute provider to the IDecorable form the descriptor
    /// works with.
    /// </summary>
    internal static class DescriptorTipo {
        /// <summary>
        /// Genera el código necesario para transformar el parámetro <paramref name="p_parametroBd"/> en
        /// el adecuado para las propiedades descritas por el <see cref="IDescriptorTipo"/>.
        /// </summary>
        /// <param name="p_parametroBd">El parámetro al que se asignará el valor en el Dao.</param>
        /// <param name="p_atributos">
        /// El <see cref="ICustomAttributeProvider"/> que contiene los atributos que definen el tipo.
        /// </param>
        public static ISentencia InicializacionParametroBd(
            this IDescriptorTipo p_descriptor,
            Variable p_parametroBd,
            System.Reflection.ICustomAttributeProvider p_atributos) {
            // Wrapping the provider lets descriptors read attributes through IDecorable, the same
            // way they read them from a MetodoDinamico.
            FachadaICustomAttributeProvider decoracionPropiedad = new FachadaICustomAttributeProvider(p_atributos);
            
            return p_descriptor.InicializacionParametroBd(p_parametroBd, decoracionPropiedad);
        }
    }
}
