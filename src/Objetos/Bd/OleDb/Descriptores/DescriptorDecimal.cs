/*
 * Maps Decimal values for OleDb commands; parameter setup goes through the shared
 * DescriptorTipoNumerico helper and reads convert with Convert.ToDecimal.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using Dalrazo.Rf.Objetos.Bd.Expresiones;
using Dalrazo.Rf.Objetos.Bd.Sentencias;

namespace Dalrazo.Rf.Objetos.Bd.OleDb.Descriptores
{
	internal class DescriptorDecimal : IDescriptorTipo
	{
		public Type Tipo
		{
			get { return typeof (Decimal); }
		}

		public IExpresion ComoValorNet(IExpresion p_valorBd)
		{
			return Expresion.Llamada("ToDecimal", typeof (Convert), p_valorBd);
		}

		public IExpresion ComoValorBd(IDireccionable p_valor)
		{
			// Outgoing values are wrapped in ValorBoxing, as in the other non-nullable
			// descriptors.
			return new ValorBoxing(p_valor);
		}

		public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
		{
			return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.Double);
		}

		public string FormatoLiteral
		{
			// A plain {0} inserts the number unquoted.
			get { return "{0}"; }
		}
	}
}
