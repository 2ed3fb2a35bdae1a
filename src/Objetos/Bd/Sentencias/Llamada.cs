/*
 * Emits a method call as a statement. It finds the named method on the given type using the
 * argument expressions' types, and lets ValorLlamada emit the call. Any return value is then
 * popped, so the stack is left as it was.
 */
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

using Dalrazo.Rf.Objetos.Bd.Expresiones;

namespace Dalrazo.Rf.Objetos.Bd.Sentencias
{
    internal class Llamada: ISentencia
    {
        private IExpresion receptor;
        private string nombre;
        private System.Type tipo;
        private IExpresion[] parametros;

        public Llamada(IExpresion p_receptor, string p_nombre,
                       System.Type p_tipo, IExpresion[] p_parametros)
        {
            receptor = p_receptor;
            nombre = p_nombre;
            tipo = p_tipo;
            parametros = p_parametros;
        }

        public void Generar(ILGenerator p_codigo)
        {
            System.Type[] tipo_parametros;

            if(parametros == null)
                tipo_parametros = System.Type.EmptyTypes;
            else
                tipo_parametros = parametros.Select(p_valor => p_valor.Tipo).ToArray();

            // The overload is chosen by the exact Tipo of each argument, and an empty type list
            // selects the parameterless overload.
            MethodInfo método = tipo.GetMethod(nombre, tipo_parametros);
            ValorLlamada llamada = new ValorLlamada(receptor, parametros, método);

            llamada.Obtener(p_codigo);
            if(método.ReturnType != typeof(void))
                p_codigo.Emit(OpCodes.Pop);
        }
    }
}
