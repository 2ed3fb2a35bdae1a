/*
 * Nullable counterpart of the Double descriptor: parameter setup and literal match it, while
 * conversion in both directions goes to DescriptorNulable<double>.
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
	internal class DescriptorDoubleNulable : IDescriptorTipo
	{
		public Type Tipo
		{
			// Underlying Double, not Nullable<double>.
			get { return typeof (Double); }
		}

		public IExpresion ComoValorNet(IExpresion p_valorBd)
		{
			var metodoConvert = typeof (Convert).GetMethod("ToDouble", new[] { typeof (object) });
			return DescriptorNulable<double>.Convertir(p_valorBd, metodoConvert);
		}

		public IExpresion ComoValorBd(IDireccionable p_valor)
		{
			return DescriptorNulable<double>.ConvertirBd(p_valor);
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
