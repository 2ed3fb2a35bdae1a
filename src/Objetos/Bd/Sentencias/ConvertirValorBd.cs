namespace Dalrazo.Rf.Objetos.Bd.Sentencias {
    using System;
    using System.Reflection;
    using System.Reflection.Emit;
    using Expresiones;

    /// <summary>
    /// Sentencia que referencia la conversión del valor de la base de datos
    /// a nulables.
    /// </summary>
    internal class ConvertirValorBd<T> : ISentencia
        where T : struct {
        private IExpresion valor;
        private MethodInfo metodo;
        
        /// <summary>
        /// Crea una nueva instancia de <see cref="ConvertirValorBd"/>.
        /// </summary>
        /// <param name="p_valor">La expresión que referencia el valor de la BD.</param>
        /// <param name="p_metodo">El método que convierte el valor de la base de datos.</param>
        public ConvertirValorBd(IExpresion p_valor, MethodInfo p_metodo) {
            this.valor = p_valor;
            this.metodo = p_metodo;
        }
        
        /// <summary>
        /// Genera el código necesario para cargar la expresión en la pila.
        /// </summary>
        /// <param name="p_codigo">El generador de código en IL.</param>
        public void Generar(ILGenerator p_codigo) {
            // Expects the database object to be on the stack already, and leaves a T? in its
            // place.
            Label valorNoNulo = p_codigo.DefineLabel();
            Label continuacion = p_codigo.DefineLabel();
            // Dup keeps a copy of the value for the conversion branch. Ceq compares it against
            // DBNull.Value by reference.
            p_codigo.Emit(OpCodes.Dup);
            p_codigo.Emit(OpCodes.Ldsfld, typeof(DBNull).GetField("Value"));
            p_codigo.Emit(OpCodes.Ceq);
            p_codigo.Emit(OpCodes.Brfalse_S, valorNoNulo);
            // On DBNull the extra copy is popped and a T? with no value is pushed in its place.
            p_codigo.Emit(OpCodes.Pop);
            // Each call to Generar declares a new local.
            LocalBuilder valorPorDefecto = p_codigo.DeclareLocal(typeof(T?));
            p_codigo.Emit(OpCodes.Ldloca, valorPorDefecto);
            p_codigo.Emit(OpCodes.Initobj, typeof(T?));
            p_codigo.Emit(OpCodes.Ldloc, valorPorDefecto);
            p_codigo.Emit(OpCodes.Br_S, continuacion);
            p_codigo.MarkLabel(valorNoNulo);
            // metodo must take the object on the stack and return T, which the Nullable
            // constructor wraps.
            p_codigo.Emit(OpCodes.Call, this.metodo);
            p_codigo.Emit(OpCodes.Newobj, typeof(T?).GetConstructor(new []{typeof(T)}));
            p_codigo.MarkLabel(continuacion);
        }
    }
}
