namespace Dalrazo.Rf.Objetos.Bd {
    using System.Data;
    using Expresiones;
    using Sentencias;
    
    internal class DescriptorTipoNumerico {
        /// <summary>
        /// Genera el código que establece el tipo del parámetro y, si está decorado con
        /// <see cref="SizeAttribute"/>, su precisión y su escala.
        /// </summary>
        /// <param name="p_parametroBd">El parámetro al que se asignará el valor en el Dao.</param>
        /// <param name="p_decorable">La decoración que contiene los atributos.</param>
        /// <param name="p_dbType">El tipo del parámetro en la base de datos.</param>
        public static ISentencia InicializacionParametroBd(
            Variable p_parametroBd,
            IDecorable p_decorable,
            DbType p_dbType) {
            // The DbType enum value is emitted as its integer and assigned through IDataParameter.
            ISentencia sentencia = Sentencia.Asignacion(
                Expresion.Propiedad((IExpresion)p_parametroBd, "DbType", typeof(IDataParameter)),
                Expresion.Entero((int)p_dbType));
            
            // Precision and scale are set only when SizeAttribute is present; otherwise they are
            // left unset. Both properties belong to IDbDataParameter, so the parameter must
            // implement that interface.
            SizeAttribute tamanio = p_decorable.ObtenerAtributo<SizeAttribute>();
            if(tamanio != null) {
                sentencia = sentencia
                    .Luego(Sentencia.Asignacion(
                        Expresion.Propiedad((IExpresion)p_parametroBd, "Precision", typeof(IDbDataParameter)),
                        Expresion.Entero(tamanio.NumericPrecision)))
                    .Luego(Sentencia.Asignacion(
                        Expresion.Propiedad((IExpresion)p_parametroBd, "Scale", typeof(IDbDataParameter)),
                        Expresion.Entero(tamanio.NumericScale)));
            }
            
            return sentencia;
        }
    }
}
