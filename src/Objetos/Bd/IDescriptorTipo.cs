using System;
using Dalrazo.Rf.Objetos.Bd.Expresiones;
using Dalrazo.Rf.Objetos.Bd.Sentencias;

namespace Dalrazo.Rf.Objetos.Bd
{
	/// <summary>
	/// Converts between a .NET type and its database form for generated code.
	/// </summary>
	interface IDescriptorTipo
	{
		Type Tipo { get; }
		/// <summary>la forma de escribir el valor como texto literal en SQL.</summary>
		string FormatoLiteral { get; }
		ISentencia InicializacionParametroBd(Variable p_parametroBd,IDecorable p_decorable);
		/// <summary>
		/// Wraps a database value so it yields the .NET value.
		/// </summary>
		IExpresion ComoValorNet(IExpresion p_valorBd);
		/// <summary>
		/// Takes an addressable value so it can be passed by reference.
		/// </summary>
		IExpresion ComoValorBd(IDireccionable p_valor);
	}
}
