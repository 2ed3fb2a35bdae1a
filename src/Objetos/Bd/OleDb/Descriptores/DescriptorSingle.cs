/*
 * Maps Single values for OleDb commands: DbType.Single parameters via DescriptorTipoNumerico,
 * reads through Convert.ToSingle, outgoing values wrapped in ValorBoxing.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using Dalrazo.Rf.Objetos.Bd.Expresiones;
using Dalrazo.Rf.Objetos.Bd.Sentencias;

namespace Dalrazo.Rf.Objetos.Bd.OleDb.Descriptores
{
	internal class DescriptorSingle : IDescriptorTipo
	{
		public Type Tipo
		{
			get { return typeof (Single); }
		}

		public IExpresion ComoValorNet(IExpresion p_valorBd)
		{
			// Convert.ToSingle keeps only about seven significant digits, so a stored 16777217
			// reads back as 16777216.
			return Expresion.Llamada("ToSingle", typeof (Convert), p_valorBd);
		}

		public IExpresion ComoValorBd(IDireccionable p_valor)
		{
			return new ValorBoxing(p_valor);
		}

		public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
		{
			return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.Single);
		}

		public string FormatoLiteral
		{
			get { return "{0}"; }
		}
	}
}
