using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace Dalrazo.Rf.Objetos.Bd.OleDb
{
	public static class OleDbCommandExtensions
	{
		public static void ConvertNamedParametersToPositionalParameters(IDbCommand p_comando)
		{
			// This function will convert named parameters to positional parameters in the Command text.
			// Example: SELECT * FROM xyz WHERE State = @State and Full_Name = @Full_Name and State = @State
			// will be converted to SELECT * FROM xyz WHERE State = ? and Full_Name = ? and State = ?
			// then populates the Parameters collection in the correct order
			var v_nuevosParametros = new List<IDbDataParameter>();
			p_comando.CommandText = Regex.Replace(p_comando.CommandText, @"(@\w*)",
			    (match) =>
			    {
				    // Only finds parameters whose ParameterName is stored without the leading '@'.
				    var p = p_comando.Parameters.OfType<IDbDataParameter>().FirstOrDefault(a => "@" + a.ParameterName == match.Groups[1].Value);
				    if (p != null)
				    {
					    var v_indice = v_nuevosParametros.Count;
					    var v_parametro = p_comando.CreateParameter();
					    // Copies are named by order of appearance. For example, @State,
					    // @Full_Name, @State become @parameter0, @parameter1, @parameter2, so a
					    // repeated name gets its own copy.
					    v_parametro.ParameterName = "@parameter" + v_indice;
					    v_parametro.Direction = p.Direction;
					    v_parametro.DbType = p.DbType;
					    v_parametro.Size = p.Size;
					    v_parametro.Scale = p.Scale;
					    v_parametro.Precision = p.Precision;
					    v_parametro.Value = p.Value;
					    v_nuevosParametros.Add(v_parametro);
					    return "?";
				    }

				    // A token with no parameter, such as an '@' inside a string literal, stays as it is.
				    return match.Value;
			    });
			// Cleared only after Replace, because the lambda looks up the originals in this same
			// collection.
			p_comando.Parameters.Clear();
			foreach (var d in v_nuevosParametros)
				p_comando.Parameters.Add(d);
		}
	}
}
