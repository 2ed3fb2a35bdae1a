/*
 * These classes describe methods of a dynamic type before they are emitted.
 * DefinicionParametroMetodo holds a parameter's name, type and In/Out flags. Metodo keeps a name,
 * attributes, return type, parameter list and a body callback. Its Generar defines the
 * MethodBuilder, names the parameters and emits the IL that the callback's statement produces.
 * MetodoSobrecargado wraps a Metodo so that the emitted method is also registered as the
 * implementation of a given interface or base method.
 */
namespace Dalrazo.Rf.Objetos.Bd {
    using System;
    using System.Reflection;
    using System.Reflection.Emit;
    using System.Linq;
    using Expresiones;
    using Sentencias;

    internal class DefinicionParametroMetodo {
        public string Nombre { get; private set; }
        public Type Tipo { get; private set; }
        public bool DeEntrada { get; private set; }
        public bool DeSalida { get; private set; }
        
        public DefinicionParametroMetodo(
            string p_nombre,
            Type p_tipo,
            bool p_deEntrada,
            bool p_deSalida) {
            this.Nombre = p_nombre;
            this.Tipo = p_tipo;
            this.DeEntrada = p_deEntrada;
            this.DeSalida = p_deSalida;
        }

        /// <summary>
        /// This shared zero-length array serves methods without parameters, so no new array is
        /// allocated per method.
        /// </summary>
        public static readonly DefinicionParametroMetodo[] ParametrosVacios = new DefinicionParametroMetodo[0];
    }

    internal class Metodo : IMetodo {
        private string nombre;
        /// <summary>
        /// The callback receives the This expression for the type under construction and returns
        /// the statement tree for the body.
        /// </summary>
        private Func<This, ISentencia> cuerpo;
        private MethodAttributes atributos;
        
        public Type Resultado { get; private set; }
        
        public DefinicionParametroMetodo[] Parametros { get; private set; }
        
        public Metodo(
            string p_nombre,
            MethodAttributes p_atributos,
            Type p_resultado,
            DefinicionParametroMetodo[] p_parametros,
            Func<This, ISentencia> p_cuerpo) {
            this.nombre = p_nombre;
            this.atributos = p_atributos;
            
            this.Resultado = p_resultado;
            this.Parametros = p_parametros;
            
            this.cuerpo = p_cuerpo;
        }
        
        public MethodBuilder Generar(TypeBuilder p_tipo) {
            Type[] argumentos = this.Parametros.Select(p_parametro => p_parametro.Tipo).ToArray();
            MethodBuilder metodo = p_tipo.DefineMethod(
                this.nombre,
                this.atributos,
                this.Resultado,
                argumentos);
            
            // Parameter positions start at 1 because position 0 in DefineParameter denotes the
            // return value. With two parameters, the loop uses 1 and then 2.
            int numeroParametro = 1;
            foreach (DefinicionParametroMetodo parametro in this.Parametros) {
                metodo.DefineParameter(
                    numeroParametro,
                    (parametro.DeEntrada ? ParameterAttributes.In : ParameterAttributes.None) |
                    (parametro.DeSalida ? ParameterAttributes.Out : ParameterAttributes.None),
                    parametro.Nombre);
                ++numeroParametro;
            }
            
            ILGenerator code = metodo.GetILGenerator();
            This this_ = Expresion.This(p_tipo);
            // The body is built only now, once the TypeBuilder exists, so the This expression
            // refers to the type being emitted.
            ISentencia sentencia = this.cuerpo(this_);
            sentencia.Generar(code);
            return metodo;
        }
        
        public MetodoSobrecargado Sobrecarga(MethodInfo p_info) {
            return new MetodoSobrecargado(p_info, this);
        }
    }

    internal class MetodoSobrecargado : IMetodo {
        private MethodInfo methodInfo;
        private IMetodo metodo;
        
        public Type Resultado { get { return this.metodo.Resultado; } }
        
        public DefinicionParametroMetodo[] Parametros { get { return this.metodo.Parametros; } }
        
        public MetodoSobrecargado(MethodInfo p_info, Metodo p_metodo) {
            this.methodInfo = p_info;
            this.metodo = p_metodo;
        }
        
        /// <summary>
        /// The method is emitted first because DefineMethodOverride needs its MethodBuilder. The
        /// override then binds it to methodInfo even when the names differ.
        /// </summary>
        public MethodBuilder Generar(TypeBuilder p_tipo) {
            MethodBuilder builder = this.metodo.Generar(p_tipo);
            p_tipo.DefineMethodOverride(builder, this.methodInfo);
            return builder;
        }
    }
}
