/*
 * Nullable counterpart of the DateTime descriptor: same parameter typing and to_date literal, with
 * conversions handed to DescriptorNulable<DateTime>.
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
	internal class DescriptorDateTimeNulable : IDescriptorTipo
	{
		public Type Tipo
		{
			get { return typeof (DateTime); }
		}

		public string FormatoLiteral
		{
			// Kept identical to the non-nullable DateTime literal, so both render values in the
			// same layout.
			get { return "to_date('{0:dd/MM/yyyy HH:mm:ss}', 'dd/mm/yyyy hh24:mi:ss')"; }
		}

		public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
		{
			return Sentencia.Asignacion(p_parametroBd.Propiedad("DbType", typeof (IDataParameter)), Expresion.Entero((int) DbType.DateTime));
		}

		public IExpresion ComoValorNet(IExpresion p_valorBd)
		{
			// The object parameter list selects Convert.ToDateTime(object) among its overloads
			// before the MethodInfo is passed on.
			var metodoConvert = typeof (Convert).GetMethod("ToDateTime", new[] { typeof (object) });
			return DescriptorNulable<DateTime>.Convertir(p_valorBd, metodoConvert);
		}

		public IExpresion ComoValorBd(IDireccionable p_valor)
		{
			return DescriptorNulable<DateTime>.ConvertirBd(p_valor);
		}
	}
}
