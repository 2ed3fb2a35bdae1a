/*
 * Emits a read-only property: Generar defines the property using the getter's return type and
 * parameter types, then emits the getter and attaches it as the get accessor.
 */
namespace Dalrazo.Rf.Objetos.Bd {
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Reflection.Emit;

    /// <summary>
    /// Propiedad de solo lectura de un tipo dinámico.
    /// </summary>
    internal class Propiedad {
        private string nombre;
        private PropertyAttributes atributos;
        private IMetodo metodoGet;
        
        public Propiedad(
            string p_nombre,
            PropertyAttributes p_atributos,
            IMetodo p_metodoGet) {
            this.nombre = p_nombre;
            this.atributos = p_atributos;
            this.metodoGet = p_metodoGet;
        }
        
        public void Generar(TypeBuilder p_tipo) {
            // The getter's parameter types become the property's index types; an empty parameter
            // list gives an ordinary, non-indexed property.
            Type[] argumentos = this.metodoGet.Parametros.Select(p_parametro => p_parametro.Tipo).ToArray();
            PropertyBuilder propiedad = p_tipo.DefineProperty(
                this.nombre,
                this.atributos,
                this.metodoGet.Resultado,
                argumentos);
            // Emitting the getter also adds it to the type as a regular method.
            MethodBuilder metodo = this.metodoGet.Generar(p_tipo);
            propiedad.SetGetMethod(metodo);
        }
    }
}
