/*
 * Nullable counterpart of the Int16 descriptor, sharing its DbType.Int16 parameter setup and
 * literal while DescriptorNulable<short> handles conversion both ways.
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
	internal class DescriptorInt16Nulable : IDescriptorTipo
	{
		public Type Tipo
		{
			// Reports Int16 itself, not the nullable form.
			get { return typeof (Int16); }
		}

		public IExpresion ComoValorNet(IExpresion p_valorBd)
		{
			// Restricting the lookup to an object parameter selects Convert.ToInt16(object) out of
			// its many overloads.
			var metodoConvert = typeof (Convert).GetMethod("ToInt16", new[] { typeof (object) });
			return DescriptorNulable<short>.Convertir(p_valorBd, metodoConvert);
		}

		public IExpresion ComoValorBd(IDireccionable p_valor)
		{
			return DescriptorNulable<short>.ConvertirBd(p_valor);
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
