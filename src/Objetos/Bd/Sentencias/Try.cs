/*
 * Wraps the body's IL in a protected exception block.
 */
using System.Reflection.Emit;

using Dalrazo.Rf.Objetos.Bd.Expresiones;

namespace Dalrazo.Rf.Objetos.Bd.Sentencias
{
    internal class Try: ISentencia
    {
        private ISentencia cuerpo;

        public Try(ISentencia p_cuerpo)
        {
            cuerpo = p_cuerpo;
        }


        public void Generar(ILGenerator p_codigo)
        {
            p_codigo.BeginExceptionBlock();
            // No catch, finally or fault section is begun here, so any the block needs must be
            // started during cuerpo.Generar on this generator.
            cuerpo.Generar(p_codigo);
            p_codigo.EndExceptionBlock(); 
        }
    }
}
