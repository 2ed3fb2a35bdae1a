/*
 * Nullable counterpart of the Decimal descriptor: same parameter setup and literal, with both
 * conversions handed to DescriptorNulable<decimal> and Tipo still reporting Decimal.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Dalrazo.Rf.Objetos.Bd.Expresiones;
using Dalrazo.Rf.Objetos.Bd.Sentencias;

namespace Dalrazo.Rf.Objetos.Bd.OleDb.Descriptores
{
	internal class DescriptorDecimalNulable : IDescriptorTipo
	{
		public Type Tipo
		{
			get { return typeof (Decimal); }
		}

		public IExpresion ComoValorNet(IExpresion p_valorBd)
		{
			// Supplying the object parameter list resolves Convert.ToDecimal to its object
			// overload, which is then passed as a MethodInfo to DescriptorNulable.
			var metodoConvert = typeof (Convert).GetMethod("ToDecimal", new[] { typeof (object) });
			return DescriptorNulable<decimal>.Convertir(p_valorBd, metodoConvert);
		}

		public IExpresion ComoValorBd(IDireccionable p_valor)
		{
			return DescriptorNulable<decimal>.ConvertirBd(p_valor);
		}

		public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
		{
			return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.Double);
		}

		public string FormatoLiteral
		{
			get { return "{0}"; }
		}
	}
}
