/*
 * Emits a method return, first pushing the value's result when one is given.
 */
using System.Reflection.Emit;

using Dalrazo.Rf.Objetos.Bd.Expresiones;

namespace Dalrazo.Rf.Objetos.Bd.Sentencias
{
    internal class Return: ISentencia
    {
        private IExpresion valor;

        public Return(IExpresion p_valor)
        {
            valor = p_valor;
        }

        public void Generar(ILGenerator p_codigo)
        {
            // A null value gives a bare ret, as a void method needs.
            if(valor != null)
                valor.Obtener(p_codigo);
            p_codigo.Emit(OpCodes.Ret);
        }
    }
}
