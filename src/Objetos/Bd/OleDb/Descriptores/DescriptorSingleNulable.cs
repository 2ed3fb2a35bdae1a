/*
 * Nullable counterpart of the Single descriptor: DbType.Single parameter setup and unquoted
 * literal as there, conversions handed to DescriptorNulable<float>.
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
	internal class DescriptorSingleNulable : IDescriptorTipo
	{
		public Type Tipo
		{
			// Underlying Single, not Nullable<float>.
			get { return typeof (Single); }
		}

		public IExpresion ComoValorNet(IExpresion p_valorBd)
		{
			// Asking for the overload taking object pins down Convert.ToSingle(object) before it
			// is given to DescriptorNulable.
			var metodoConvert = typeof (Convert).GetMethod("ToSingle", new[] { typeof (object) });
			return DescriptorNulable<float>.Convertir(p_valorBd, metodoConvert);
		}

		public IExpresion ComoValorBd(IDireccionable p_valor)
		{
			return DescriptorNulable<float>.ConvertirBd(p_valor);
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
