/*
 * Emits rethrow, which is valid IL only inside a catch handler block.
 */
using System.Reflection.Emit;

using Dalrazo.Rf.Objetos.Bd.Expresiones;

namespace Dalrazo.Rf.Objetos.Bd.Sentencias
{
    internal class Rethrow: ISentencia
    {
        public void Generar(ILGenerator p_codigo)
        {
            p_codigo.Emit(OpCodes.Rethrow);
        }
    }
}
