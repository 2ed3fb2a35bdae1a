/*
 * Maps Boolean values for OleDb commands: builds a statement that sets a parameter's DbType,
 * expressions that convert a value read back and wrap an outgoing one, and a bare literal pattern.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using Dalrazo.Rf.Objetos.Bd.Expresiones;
using Dalrazo.Rf.Objetos.Bd.Sentencias;

namespace Dalrazo.Rf.Objetos.Bd.OleDb.Descriptores
{
	internal class DescriptorBoolean : IDescriptorTipo
	{
		public Type Tipo
		{
			get { return typeof (Boolean); }
		}

		public string FormatoLiteral
		{
			get { return "{0}"; }
		}

		public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
		{
			// The enum is emitted as its integer value through Expresion.Entero.
			return Sentencia.Asignacion(p_parametroBd.Propiedad("DbType", typeof (IDataParameter)), Expresion.Entero((int) DbType.Boolean));
		}

		public IExpresion ComoValorNet(IExpresion p_valorBd)
		{
			return Expresion.Llamada("ToBoolean", typeof (Convert), p_valorBd);
		}

		public IExpresion ComoValorBd(IDireccionable p_valor)
		{
			return new ValorBoxing(p_valor);
		}
	}
}
