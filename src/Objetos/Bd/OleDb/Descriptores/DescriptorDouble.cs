using System;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using Dalrazo.Rf.Objetos.Bd.Expresiones;
using Dalrazo.Rf.Objetos.Bd.Sentencias;

namespace Dalrazo.Rf.Objetos.Bd.OleDb.Descriptores
{
	internal class DescriptorDouble : IDescriptorTipo
	{
		public Type Tipo
		{
			get { return typeof (Double); }
		}

		public IExpresion ComoValorNet(IExpresion p_valorBd)
		{
			return Expresion.Llamada("ToDouble", typeof (Convert), p_valorBd);
		}

		public IExpresion ComoValorBd(IDireccionable p_valor)
		{
			return new ValorBoxing(p_valor);
		}

		public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
		{
			// The DbType passed here is the only argument to the shared numeric parameter setup
			// that differs from one descriptor to the next.
			return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.Double);
		}

		public string FormatoLiteral
		{
			// Numbers are inserted without quotes.
			get { return "{0}"; }
		}
	}
}
