/*
 * Maps Int16 values for OleDb commands: DbType.Int16 parameters via DescriptorTipoNumerico, reads
 * through Convert.ToInt16, outgoing values wrapped in ValorBoxing, unquoted literals.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using Dalrazo.Rf.Objetos.Bd.Expresiones;
using Dalrazo.Rf.Objetos.Bd.Sentencias;

namespace Dalrazo.Rf.Objetos.Bd.OleDb.Descriptores
{
	internal class DescriptorInt16 : IDescriptorTipo
	{
		public Type Tipo
		{
			get { return typeof (Int16); }
		}

		public IExpresion ComoValorNet(IExpresion p_valorBd)
		{
			// Convert.ToInt16 rejects values outside -32768 to 32767 with an OverflowException, so
			// a stored 40000 fails here.
			return Expresion.Llamada("ToInt16", typeof (Convert), p_valorBd);
		}

		public IExpresion ComoValorBd(IDireccionable p_valor)
		{
			return new ValorBoxing(p_valor);
		}

		public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
		{
			return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.Int16);
		}

		public string FormatoLiteral
		{
			get { return "{0}"; }
		}
	}
}
