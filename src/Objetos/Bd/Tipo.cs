/*
 * Tipo collects the members of one dynamic class and emits them. The TypeBuilder is created in the
 * module at once, and fields are defined immediately through DefinirCampo. Constructors,
 * properties and methods are only queued through Insertar and are emitted by Generar. Generar then
 * calls CreateType and passes the finished Type to the optional callback.
 */
namespace Dalrazo.Rf.Objetos.Bd {
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Reflection.Emit;

    /// <summary>
    /// Tipo dinámico definido en un <see cref="Modulo"/>.
    /// </summary>
    internal class Tipo {
        public TypeBuilder builder;
        private Modulo modulo;
        private string nombre;
        private TypeAttributes atributos;
        private Type padre;
        private Type[] interfaces;
        
        private List<Campo> campos;
        private List<Constructor> constructores;
        private List<Propiedad> propiedades;
        private List<IMetodo> metodos;
        
        /// <summary>
        /// Se invoca con el tipo creado al terminar la generación.
        /// </summary>
        private Action<Type> callback;
        
        public Tipo(
            Modulo p_modulo,
            string p_nombre,
            TypeAttributes p_atributos,
            Type p_padre,
            Type[] p_interfaces,
            Action<Type> p_callback) {
            // The builder is created in the constructor so that Campo and the member builders can
            // use it before Generar runs.
            this.builder = p_modulo.builder.DefineType(p_nombre, p_atributos, p_padre, p_interfaces);
            
            this.modulo = p_modulo;
            this.nombre = p_nombre;
            this.atributos = p_atributos;
            this.padre = p_padre;
            this.interfaces = p_interfaces;
            
            this.campos = new List<Campo>();
            this.constructores = new List<Constructor>();
            this.propiedades = new List<Propiedad>();
            this.metodos = new List<IMetodo>();
            this.callback = p_callback;
        }
        
        public Campo DefinirCampo(
            string p_nombre,
            Type p_tipoCampo,
            FieldAttributes p_atributos) {
            Campo campo = new Campo(this, p_nombre, p_tipoCampo, p_atributos);
            this.campos.Add(campo);
            return campo;
        }
        
        public void Generar() {
            // Members are emitted in this order: constructors, then properties, then methods. All
            // of them must be emitted before CreateType, which closes the builder to further
            // definitions.
            foreach(Constructor constructor in this.constructores) {
                constructor.Generar(this.builder);
            }
            foreach(Propiedad propiedad in this.propiedades) {
                propiedad.Generar(this.builder);
            }
            foreach(IMetodo metodo in this.metodos) {
                metodo.Generar(this.builder);
            }
            
            // A null callback still finalizes the type, but the resulting Type is discarded.
            if(this.callback == null)
                this.builder.CreateType();
            else
                this.callback(this.builder.CreateType());
        }
        
        public void Insertar(Constructor p_constructor) {
            this.constructores.Add(p_constructor);
        }
        
        public void Insertar(Propiedad p_propiedad) {
            this.propiedades.Add(p_propiedad);
        }
        
        /// <summary>
        /// Properties are appended in enumeration order, which is the order in which they are
        /// emitted.
        /// </summary>
        public void Insertar(IEnumerable<Propiedad> p_propiedades) {
            this.propiedades.AddRange(p_propiedades);
        }
        
        /// <summary>
        /// Methods are emitted in insertion order during Generar. A MetodoSobrecargado inserted
        /// here also registers its override.
        /// </summary>
        public void Insertar(IMetodo p_metodo) {
            this.metodos.Add(p_metodo);
        }
    }
}
