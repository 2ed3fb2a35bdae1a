/*
 * Ensamblado is the root of the emit hierarchy. It creates a dynamic assembly in the current
 * application domain and hands out Modulo objects, recording each one. Generar later walks those
 * modules in definition order, so each module emits its types.
 */
namespace Dalrazo.Rf.Objetos.Bd {
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Reflection.Emit;
    using System.Threading;

    internal class Ensamblado {
        public AssemblyBuilder builder;
        private String nombre;
        
        private String nombreFichero;
    
        private AssemblyBuilderAccess acceso;
        
        private List<Modulo> modulos;
    
        /// <summary>
        /// Crea el ensamblado.
        /// </summary>
        public Ensamblado(String p_nombre, AssemblyBuilderAccess p_acceso) {
            AppDomain dominio = Thread.GetDomain();
            AssemblyName nombre = new AssemblyName();
            nombre.Name = p_nombre;
            nombre.Version = new Version(1, 0, 0, 0);
            
            this.builder = dominio.DefineDynamicAssembly(nombre, p_acceso);
            
            this.nombre = p_nombre;
            this.acceso = p_acceso;
            this.modulos = new List<Modulo>();
        }
        
        public Modulo DefinirModulo(String p_nombre) {
            Modulo modulo = new Modulo(this, this.nombreFichero, p_nombre);
            this.modulos.Add(modulo);
            return modulo;
        }
        
        /// <summary>
        /// Call this only after all modules and their types are populated, because each
        /// Modulo.Generar finalizes its types.
        /// </summary>
        public void Generar() {
            foreach(Modulo module in this.modulos) {
                module.Generar();
            }   
        }
    }
}
