/*
 * Nullable counterpart of the UInt16 descriptor, reusing its DbType.UInt16 parameter setup and
 * literal while DescriptorNulable<ushort> converts in both directions.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using Dalrazo.Rf.Objetos.Bd.Expresiones;
using Dalrazo.Rf.Objetos.Bd.Sentencias;

namespace Dalrazo.Rf.Objetos.Bd.OleDb.Descriptores
{
	internal class DescriptorUInt16Nulable:IDescriptorTipo
	{
		public Type Tipo
		{
			// Reports UInt16, not the nullable form.
			get { return typeof (UInt16); }
		}
		public string FormatoLiteral
		{
			get { return "{0}"; }
		}
		public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
		{
			return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.UInt16);
		}
		public IExpresion ComoValorNet(IExpresion p_valorBd)
		{
			// Limiting the lookup to an object parameter yields the one Convert.ToUInt16(object)
			// overload to hand to DescriptorNulable.
			var metodoConvert = typeof (Convert).GetMethod("ToUInt16", new[] { typeof (object) });
			return DescriptorNulable<ushort>.Convertir(p_valorBd, metodoConvert);
		}
		public IExpresion ComoValorBd(IDireccionable p_valor)
		{
			return DescriptorNulable<ushort>.ConvertirBd(p_valor);
		}
	}
}
