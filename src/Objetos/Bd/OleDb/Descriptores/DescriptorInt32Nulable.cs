/*
 * Nullable counterpart of the Int32 descriptor: same DbType.Int32 parameter setup and literal,
 * with DescriptorNulable<int> doing both conversions from the Convert method found below.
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
	internal class DescriptorInt32Nulable : IDescriptorTipo
	{
		public Type Tipo
		{
			get { return typeof (Int32); }
		}

		public IExpresion ComoValorNet(IExpresion p_valorBd)
		{
			// The typeof(object) parameter list is what makes this lookup pick a single overload
			// of Convert.ToInt32.
			var metodoConvert = typeof (Convert).GetMethod("ToInt32", new[] { typeof (object) });
			return DescriptorNulable<int>.Convertir(p_valorBd, metodoConvert);
		}

		public IExpresion ComoValorBd(IDireccionable p_valor)
		{
			return DescriptorNulable<int>.ConvertirBd(p_valor);
		}

		public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
		{
			return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.Int32);
		}

		public string FormatoLiteral
		{
			get { return "{0}"; }
		}
	}
}
