/*
 * These generic static helpers, keyed by the struct T, pair the database-to-T? conversion, which
 * uses a supplied conversion method, with the reverse expression from T? back to a database value.
 */
namespace Dalrazo.Rf.Objetos.Bd {
    using Expresiones;
    using System.Reflection;
    using Sentencias;
    
    internal static class DescriptorNulable<T> where T : struct {
        public static IExpresion Convertir(
            IExpresion p_valorBd,
            MethodInfo p_metodoConversion) {
            return new ValorBdANullable<T>(p_valorBd, p_metodoConversion);
        }
        
        public static IExpresion ConvertirBd(IDireccionable p_valor) {
            return new ValorNullableABd<T>(p_valor);
        }
    }
}
