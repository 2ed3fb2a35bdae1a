/*
 * Statement that emits no IL at all, used where one is required.
 */
using System.Reflection.Emit;

namespace Dalrazo.Rf.Objetos.Bd.Sentencias
{
    internal class Nop: ISentencia
    {
        public void Generar(ILGenerator p_codigo)
        {
          	// no hacer nada
        }
    }
}
