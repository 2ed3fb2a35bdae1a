/*
 * Joins two statements so their IL is emitted back to back; longer blocks come from nesting
 * Secuencia.
 */
using System.Reflection.Emit;

using Dalrazo.Rf.Objetos.Bd.Expresiones;

namespace Dalrazo.Rf.Objetos.Bd.Sentencias
{
    internal class Secuencia: ISentencia
    {
        private ISentencia primera;
        private ISentencia segunda;

        public Secuencia(ISentencia p_primera, ISentencia p_segunda)
        {
            primera = p_primera;
            segunda = p_segunda;
        }

        public void Generar(ILGenerator p_codigo)
        {
            // The first statement's code must come before the second's in the IL stream.
            primera.Generar(p_codigo);
            segunda.Generar(p_codigo);
       	}
    }
}
