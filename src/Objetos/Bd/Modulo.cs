/*
 * Modulo wraps one dynamic module of an Ensamblado. Types are created through DefinirTipo, which
 * registers them in order. Generar then emits and finalizes each type in that same order.
 */
namespace Dalrazo.Rf.Objetos.Bd {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Reflection.Emit;

    internal class Modulo {
        public ModuleBuilder builder;
        private Ensamblado ensamblado;
        private string nombre;
        
        private List<Tipo> tipos;
    
        public Modulo(
            Ensamblado p_ensamblado,
            string p_nombreFichero,
            string p_nombre) {
            // With no file name the module is transient. With a file name, the module is defined
            // under that name with symbol information enabled.
            if(string.IsNullOrEmpty(p_nombreFichero))
                this.builder = p_ensamblado.builder.DefineDynamicModule(p_nombre);
            else
                this.builder = p_ensamblado.builder.DefineDynamicModule(p_nombre, p_nombreFichero, true);
            
            this.ensamblado = p_ensamblado;
            this.nombre = p_nombre;
        
            this.tipos = new List<Tipo>();
        }
    
        public Tipo DefinirTipo(
            string p_nombre,
            TypeAttributes p_atributos,
            Type p_padre,
            Type[] p_interfaces,
            Action<Type> p_callback) {
            Tipo tipo = new Tipo(this, p_nombre, p_atributos, p_padre, p_interfaces, p_callback);
            this.tipos.Add(tipo);
            return tipo;
        }
        
        public void Generar() {
            // The loop is indexed and re-reads Count on each pass, so types added to the list
            // while an earlier type is generating are also emitted.
            for(int i = 0; i < this.tipos.Count(); ++i) {
                Tipo tipo = this.tipos[i];
                tipo.Generar();
            }
        }
    }
}
