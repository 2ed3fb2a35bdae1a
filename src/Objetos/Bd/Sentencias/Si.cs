/*
 * Emits an if statement: the condition's value goes onto the stack, and Brfalse skips the then
 * branch when that value is false, zero or null.
 */
using System.Reflection.Emit;

using Dalrazo.Rf.Objetos.Bd.Expresiones;

namespace Dalrazo.Rf.Objetos.Bd.Sentencias
{
    internal class Si: ISentencia
    {
        private IExpresion condicion;
        private ISentencia entonces;
        private ISentencia sino;

        public Si(IExpresion p_condicion, ISentencia p_entonces,
                  ISentencia p_sino)
        {
            condicion = p_condicion;
            entonces = p_entonces;
            sino = p_sino;
        }

        public void Generar(ILGenerator p_codigo)
        {
       		// With no else branch, one label is enough; it marks the code after the then branch.
       		if(sino == null)
            {
       			Label etiqueta_fin = p_codigo.DefineLabel();

        		condicion.Obtener(p_codigo);
				p_codigo.Emit(System.Reflection.Emit.OpCodes.Brfalse, etiqueta_fin);

                entonces.Generar(p_codigo);
        		p_codigo.MarkLabel(etiqueta_fin);
            }
            else
            {
       			Label etiqueta_sino = p_codigo.DefineLabel();
       			Label etiqueta_fin = p_codigo.DefineLabel();

        		condicion.Obtener(p_codigo);
				p_codigo.Emit(System.Reflection.Emit.OpCodes.Brfalse, etiqueta_sino);
                entonces.Generar(p_codigo);
				// Jumps past the else code, so a true condition runs only the then branch.
				p_codigo.Emit(System.Reflection.Emit.OpCodes.Br, etiqueta_fin);

        		// Brfalse lands here, so the else code runs only when the condition is false.
        		p_codigo.MarkLabel(etiqueta_sino);
                sino.Generar(p_codigo);
        		p_codigo.MarkLabel(etiqueta_fin);
            }
       	}
    }
}
