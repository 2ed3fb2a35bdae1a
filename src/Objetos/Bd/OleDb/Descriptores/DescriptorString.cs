/*
 * Maps String values for OleDb commands: parameters get DbType.String and, when a SizeAttribute is
 * present, a Size; literals are single-quoted.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using Dalrazo.Rf.Objetos.Bd.Expresiones;
using Dalrazo.Rf.Objetos.Bd.Sentencias;

namespace Dalrazo.Rf.Objetos.Bd.OleDb.Descriptores
{
	internal class DescriptorString : IDescriptorTipo
	{
		public Type Tipo
		{
			get { return typeof (String); }
		}

		public string FormatoLiteral
		{
			get { return "'{0}'"; }
		}

		public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
		{
			ISentencia v_resultado;
			v_resultado = Sentencia.Asignacion(p_parametroBd.Propiedad("DbType", typeof (IDataParameter)), Expresion.Entero((int) DbType.String));
			// Size is set only when the decorated member carries a SizeAttribute, and goes through
			// IDbDataParameter because IDataParameter has no Size property; with StringLength 50
			// the chained result sets DbType, then Size to 50.
			var v_atributoSize = p_decorable.ObtenerAtributo<SizeAttribute>();
			if (v_atributoSize != null)
				v_resultado = Sentencia.Luego(v_resultado, Sentencia.Asignacion(p_parametroBd.Propiedad("Size", typeof (IDbDataParameter)), Expresion.Entero(v_atributoSize.StringLength)));
			return v_resultado;
		}

		public IExpresion ComoValorNet(IExpresion p_valorBd)
		{
			return new ValorBdAString(p_valorBd);
		}

		public IExpresion ComoValorBd(IDireccionable p_valor)
		{
			return new ValorStringABd(p_valor);
		}
	}
}
