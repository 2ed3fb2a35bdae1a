/*
 * Nullable counterpart of the Boolean descriptor: parameter typing and the literal pattern are the
 * same, while both conversions are handed to DescriptorNulable<bool>.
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
	internal class DescriptorBooleanNulable : IDescriptorTipo
	{
		public Type Tipo
		{
			// Same underlying Boolean as the non-nullable descriptor, not Nullable<bool>.
			get { return typeof (Boolean); }
		}

		public string FormatoLiteral
		{
			get { return "{0}"; }
		}

		public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
		{
			return Sentencia.Asignacion(p_parametroBd.Propiedad("DbType", typeof (IDataParameter)), Expresion.Entero((int) DbType.Boolean));
		}

		public IExpresion ComoValorNet(IExpresion p_valorBd)
		{
			// Passing the object parameter list picks the single Convert.ToBoolean(object)
			// overload; a lookup by name alone would be ambiguous among its overloads.
			var metodoConvert = typeof (Convert).GetMethod("ToBoolean", new[] { typeof (object) });
			return DescriptorNulable<bool>.Convertir(p_valorBd, metodoConvert);
		}

		public IExpresion ComoValorBd(IDireccionable p_valor)
		{
			return DescriptorNulable<bool>.ConvertirBd(p_valor);
		}
	}
}
