namespace Dalrazo.Rf.Objetos.Bd.Sentencias {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Reflection.Emit;
    using Expresiones;

    internal static class Sentencia {
        /// <summary>
        /// Crea una nueva sentencia <see cref="Asignacion"/>.
        /// </summary>
        /// <param name="p_asignable">La expresión a la que realizar la asignación.</param>
        /// <param name="p_valor">El valor que se asigna.</param>
        public static ISentencia Asignacion(IAsignable p_asignable, IExpresion p_valor) {
            return new Asignacion(p_asignable, p_valor);
        }
        
        /// <summary>
        /// Crea una nueva <see cref="Catch"/>.
        /// </summary>
        /// <param name="p_excepcion">La excepción que toma el bloque.</param>
        /// <param name="p_cuerpo">La sentencia que representa el cuerpo del bloque.</param>
        public static Catch Catch(Excepcion p_excepcion, ISentencia p_cuerpo) {
            return new Catch(p_excepcion, p_cuerpo);
        }
        
        /// <summary>
        /// Crea una nueva <see cref="Catch"/>.
        /// </summary>
        /// <param name="p_cuerpo">La sentencia que representa el cuerpo del bloque.</param>
        public static Catch Catch<TExcepcion>(Func<Excepcion, ISentencia> p_cuerpo) {
            // The exception variable is created first so that the body built by p_cuerpo can refer
            // to it.
            var variable = new Excepcion(typeof(TExcepcion));
            ISentencia cuerpo = p_cuerpo(variable);
            return new Catch(variable, cuerpo);
        }
        
        /// <summary>
        /// Crea una nueva sentencia <see cref="ConvertirValorBd"/> para el tipo <paramref name="T"/>.
        /// </summary>
        /// <typeparam name="T">El tipo que debe contener la variable enviada.</typeparam>
        /// <param name="p_valor">El valor en la base de datos.</param> 
        /// <param name="p_metodo">El método de conversión.</param> 
        public static ConvertirValorBd<T> ConvertirValorBd<T>(
            IExpresion p_valor,
            MethodInfo p_metodo) where T : struct {
            return new ConvertirValorBd<T>(p_valor, p_metodo);
        }
        
        /// <summary>
        /// Crea una nueva sentencia <see cref="Si"/>.
        /// </summary>
        /// <param name="p_condicion">La condición en la sentencia de control.</param>
        /// <param name="p_entonces">La sentencia a ejecutar si la condición se satisface.</param>
        public static Si Si(IExpresion p_condicion, ISentencia p_entonces) {
            // Without an else branch, p_sino is null.
            return new Si(p_condicion, p_entonces, null);
        }
        
        /// <summary>
        /// Crea una nueva sentencia <see cref="Si"/>.
        /// </summary>
        /// <param name="p_condicion">La condición en la sentencia de control.</param>
        /// <param name="p_entonces">La sentencia a ejecutar si la condición se satisface.</param>
        /// <param name="p_sino">La sentencia a ejecutar si la condición no se satisface.</param>
        public static Si Si(
            IExpresion p_condicion,
            ISentencia p_entonces,
            ISentencia p_sino) {
            return new Si(p_condicion, p_entonces, p_sino);
        }
        
        /// <summary>
        /// Crea una nueva sentencia <see cref="Llamada"/> que representa una llamada a un método
        /// estático.
        /// </summary>
        /// <param name="p_nombre">El nombre del método a llamar.</param>
        public static ISentencia Llamada(string p_nombre, Type p_tipo, params IExpresion[] p_parametros) {
            // A null receiver marks the call as static.
            return new Llamada(null, p_nombre, p_tipo, p_parametros);
        }
        
        /// <summary>
        /// Crea una nueva sentencia <see cref="Llamada"/> que representa una llamada a un método de instancia.
        /// </summary>
        /// <param name="p_receptor">El receptor del mensaje.</param>
        /// <param name="p_nombre">El nombre del método a llamar.</param>
        public static ISentencia Llamada(
            IExpresion p_receptor,
            string p_nombre,
            Type p_tipo,
            params IExpresion[] p_parametros) {
            return new Llamada(p_receptor, p_nombre, p_tipo, p_parametros);
        }
        
        /// <summary>
        /// Crea una nueva sentencia <see cref="Nop"/>.
        /// </summary>
        public static ISentencia Nop() {
            return new Nop();
        }
        
        /// <summary>
        /// Crea una nueva <see cref="Rethrow"/>.
        /// </summary>
        public static Rethrow Rethrow() {
            return new Rethrow();
        }
        
        /// <summary>
        /// Crea una nueva <see cref="Return"/>.
        /// </summary>
        public static Return Return() {
            // A null value marks a return with nothing on the stack, as in void methods and
            // constructors.
            return new Return(null);
        }
        
        /// <summary>
        /// Crea una nueva <see cref="Return"/>.
        /// </summary>
        /// <param name="p_valor">El valor que se devuelve.</param>
        public static Return Return(IExpresion p_valor) {
            return new Return(p_valor);
        }
        
        /// <summary>
        /// Creaun nueva <see cref="Secuencia"/> con la sentencia actual seguida de <paramref name="p_segunda"/>.
        /// </summary>
        /// <param name="p_primera">Primera sentencia de la secuencia.</param>
        /// <param name="p_segunda">Segunda sentencia de la secuencia.</param>
        public static ISentencia Luego(this ISentencia p_primera, ISentencia p_segunda) {
            return new Secuencia(p_primera, p_segunda);
        }
        
        /// <summary>
        /// Crea una nueva sentencia que es la composición de una sentencia, seguida de todas las p_sentencias
        /// anteriores en el orden en el que se han pasado.
        /// </summary>
        /// <param name="p_continuacion">Enumerable de sentencias.</param>
        public static ISentencia Luego(
            this ISentencia p_primera,
            IEnumerable<ISentencia> p_continuacion) {
            // DefaultIfEmpty on an empty sequence yields just p_primera, so the fold always has at
            // least one element and Aggregate never throws. The fold nests to the left: with
            // p_primera s and a continuation of c1 and c2, the result is Secuencia(Secuencia(s,
            // c1), c2). An empty continuation returns p_primera unchanged.
            return Enumerable.Empty<ISentencia>()
                .DefaultIfEmpty(p_primera)
                .Concat(p_continuacion)
                .Aggregate((a, b) => a.Luego(b));
        }
        
        /// <summary>
        /// Crea una nueva sentencia que es la composición de una sentencia, seguida de todas las p_sentencias
        /// anteriores en el orden en el que se han pasado, si la condición se cumple(si no deuelve la propia
        /// sentencia).
        /// </summary>
        /// <param name="p_primera">Primera sentencia de la secuencia.</param>
        /// <param name="p_condicion">La condición que debe cumplirse para ejecutar la sección.</param>
        /// <param name="p_segunda">
        /// Función que  construye  un enumerable de sentencias.
        /// Se utilizará si se cumple la condición.
        /// </param>
        public static ISentencia LuegoSi(
            this ISentencia p_primera,
            bool p_condicion,
            Func<ISentencia> p_segunda) {
            // p_segunda is called only when the condition holds, so its statements are never built
            // otherwise.
            if(p_condicion)
                return new Secuencia(p_primera, p_segunda());
            else
                return p_primera;
        }
        
        /// <summary>
        /// Crea una nueva <see cref="Throw"/>.
        /// </summary>
        /// <param name="p_excepcion">La expresión que representa la excepción a lanzar.</param>
        public static Throw Throw(IExpresion p_excepcion) {
            return new Throw(p_excepcion);
        }
        
        /// <summary>
        /// Crea una nueva <see cref="Try"/>.
        /// </summary>
        /// <param name="p_cuerpo">La sentencia que representa el cuerpo del bloque.</param>
        public static Try Try(ISentencia p_cuerpo) {
            return new Try(p_cuerpo);
        }
        
        /// <summary>
        /// Crea una nueva <see cref="Try"/>.
        /// </summary>
        /// <param name="p_cuerpo">La sentencia que representa el cuerpo del bloque.</param>
        /// <param name="p_bloquesCatch">La secuencia de bloques catch que se definen.</param>
        public static Try Try(ISentencia p_cuerpo, params Catch[] p_bloquesCatch) {
            // The catch blocks go inside the Try, after the body. Each Catch starts with
            // BeginCatchBlock, which needs the exception block that the Try opens.
            ISentencia bloque = p_cuerpo.Luego(p_bloquesCatch);
            return new Try(bloque);
        }
    }
}
