/*
 * Emits a throw: the exception expression is pushed and the throw opcode raises it, so the
 * expression must yield a reference.
 */
using System.Reflection.Emit;

using Dalrazo.Rf.Objetos.Bd.Expresiones;

namespace Dalrazo.Rf.Objetos.Bd.Sentencias
{
    internal class Throw: ISentencia
    {
        private IExpresion excepcion;

        public Throw(IExpresion p_excepcion)
        {
            excepcion = p_excepcion;
        }

        public void Generar(ILGenerator p_codigo)
        {
            excepcion.Obtener(p_codigo);
            p_codigo.Emit(OpCodes.Throw);
        }
    }
}
