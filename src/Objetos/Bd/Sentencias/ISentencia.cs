/*
 * A statement that writes its IL through the given generator.
 */
using System.Reflection.Emit;

namespace Dalrazo.Rf.Objetos.Bd.Sentencias
{
	interface ISentencia
	{
		void Generar(ILGenerator p_codigo);
	}
}
