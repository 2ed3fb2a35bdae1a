/*
 * Wraps one field of a dynamic type: the constructor defines it immediately on the owning Tipo's
 * TypeBuilder and keeps its name, field type and attributes.
 */
namespace Dalrazo.Rf.Objetos.Bd {
    using System;
    using System.Reflection;
    using System.Reflection.Emit;
    using Expresiones;
    using Sentencias;

    internal class Campo {
        public FieldBuilder builder;
        
        private Tipo tipo;
        private Type tipoCampo;
        private FieldAttributes atributos;
        
        public string Nombre { get; private set; }
        public Type Tipo { get { return tipoCampo; } }
    
        public Campo(Tipo p_tipo, string p_nombre, Type p_tipoCampo, FieldAttributes p_atributos) {
            // This must run before that Tipo's CreateType, because a finished TypeBuilder accepts
            // no new fields.
            this.builder = p_tipo.builder.DefineField(p_nombre, p_tipoCampo, p_atributos);
            
            this.tipo = p_tipo;
            this.Nombre = p_nombre;
            this.tipoCampo = p_tipoCampo;
            this.atributos = p_atributos;
        }
    }
}
