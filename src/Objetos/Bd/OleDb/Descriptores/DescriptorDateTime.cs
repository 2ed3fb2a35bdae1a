/*
 * Maps DateTime values for OleDb commands, typing parameters as DbType.DateTime and writing
 * literals as to_date calls.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using Dalrazo.Rf.Objetos.Bd.Expresiones;
using Dalrazo.Rf.Objetos.Bd.Sentencias;

namespace Dalrazo.Rf.Objetos.Bd.OleDb.Descriptores
{
	internal class DescriptorDateTime : IDescriptorTipo
	{
		public Type Tipo
		{
			get { return typeof (DateTime); }
		}

		public string FormatoLiteral
		{
			// The .NET pattern (MM month, mm minutes) and the to_date pattern (mm month, mi
			// minutes, hh24 hours) describe the same day/month/year 24-hour layout and must change
			// together.
			get { return "to_date('{0:dd/MM/yyyy HH:mm:ss}', 'dd/mm/yyyy hh24:mi:ss')"; }
		}

		public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
		{
			return Sentencia.Asignacion(p_parametroBd.Propiedad("DbType", typeof (IDataParameter)), Expresion.Entero((int) DbType.DateTime));
		}

		public IExpresion ComoValorNet(IExpresion p_valorBd)
		{
			return Expresion.Llamada("ToDateTime", typeof (Convert), p_valorBd);
		}

		public IExpresion ComoValorBd(IDireccionable p_valor)
		{
			return new ValorBoxing(p_valor);
		}
	}
}
