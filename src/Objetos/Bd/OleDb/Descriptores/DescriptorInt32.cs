/*
 * Maps Int32 values for OleDb commands: DbType.Int32 parameters via DescriptorTipoNumerico, reads
 * through Convert.ToInt32, outgoing values wrapped in ValorBoxing.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using Dalrazo.Rf.Objetos.Bd.Expresiones;
using Dalrazo.Rf.Objetos.Bd.Sentencias;

namespace Dalrazo.Rf.Objetos.Bd.OleDb.Descriptores
{
	internal class DescriptorInt32 : IDescriptorTipo
	{
		public Type Tipo
		{
			get { return typeof (Int32); }
		}

		public IExpresion ComoValorNet(IExpresion p_valorBd)
		{
			// Convert.ToInt32 rounds a fractional value to even, so 2.5 gives 2 and 3.5 gives 4;
			// values beyond the Int32 range throw OverflowException.
			return Expresion.Llamada("ToInt32", typeof (Convert), p_valorBd);
		}

		public IExpresion ComoValorBd(IDireccionable p_valor)
		{
			return new ValorBoxing(p_valor);
		}

		public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
		{
			return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.Int32);
		}

		public string FormatoLiteral
		{
			// Unquoted numeric literal.
			get { return "{0}"; }
		}
	}
}
