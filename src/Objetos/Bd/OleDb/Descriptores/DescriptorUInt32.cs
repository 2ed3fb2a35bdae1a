/*
 * Maps UInt32 values for OleDb commands: DbType.UInt32 parameters via DescriptorTipoNumerico,
 * reads through Convert.ToUInt32, outgoing values wrapped in ValorBoxing.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using Dalrazo.Rf.Objetos.Bd.Expresiones;
using Dalrazo.Rf.Objetos.Bd.Sentencias;

namespace Dalrazo.Rf.Objetos.Bd.OleDb.Descriptores
{
	internal class DescriptorUInt32:IDescriptorTipo
	{
		public Type Tipo
		{
			get { return typeof (UInt32); }
		}
		public string FormatoLiteral
		{
			// Unquoted numeric literal.
			get { return "{0}"; }
		}
		public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
		{
			return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.UInt32);
		}
		public IExpresion ComoValorNet(IExpresion p_valorBd)
		{
			// Convert.ToUInt32 accepts 0 to 4294967295; a negative stored value such as -5 throws
			// OverflowException.
			return Expresion.Llamada("ToUInt32", typeof (Convert), p_valorBd);
		}
		public IExpresion ComoValorBd(IDireccionable p_valor)
		{
			return new ValorBoxing(p_valor);
		}
	}
}
