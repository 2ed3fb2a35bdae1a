/*
 * Nullable counterpart of the UInt32 descriptor: parameter setup and literal are unchanged, and
 * DescriptorNulable<uint> performs both conversions.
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
	internal class DescriptorUInt32Nulable:IDescriptorTipo
	{
		public Type Tipo
		{
			// Tipo stays UInt32, matching the non-nullable descriptor.
			get { return typeof (UInt32); }
		}
		public string FormatoLiteral
		{
			get { return "{0}"; }
		}
		public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
		{
			return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.UInt32);
		}
		public IExpresion ComoValorNet(IExpresion p_valorBd)
		{
			// The object parameter list resolves Convert.ToUInt32 to its single object overload; a
			// name-only lookup would be ambiguous.
			var metodoConvert = typeof (Convert).GetMethod("ToUInt32", new[] { typeof (object) });
			return DescriptorNulable<uint>.Convertir(p_valorBd, metodoConvert);
		}
		public IExpresion ComoValorBd(IDireccionable p_valor)
		{
			return DescriptorNulable<uint>.ConvertirBd(p_valor);
		}
	}
}
