using System;
using System.Data;
using Dalrazo.Rf.Objetos;

namespace Dalrazo.Datos
{
    /// <summary>A company; handed in by the caller.</summary>
    public interface IEmpresa
    {
        int Codigo { get; }
        IGrupoEmpresas Grupo { get; }
    }

    /// <summary>A group of companies; handed in by the caller.</summary>
    public interface IGrupoEmpresas
    {
        int Codigo { get; }
    }

    public delegate TResultado Consulta<in TContexto, out TResultado>(TContexto contexto);

    /// <summary>What a query sees of the database: the ERP package, in one transaction.</summary>
    public interface IContexto
    {
        Cs_accspy_pkg Cs_accspy_pkg { get; }
    }

    public interface IConector
    {
        T Ejecutar<T>(Consulta<IContexto, T> consulta);
    }

    /// <summary>
    /// Runs each query in a transaction of its own over the connection, committed when the query
    /// ends and rolled back when it throws.
    /// </summary>
    public class Conector : IConector
    {
        readonly IDbConnection conexion;

        public Conector(IDbConnection conexion)
        {
            if (conexion == null) throw new ArgumentNullException("conexion");
            this.conexion = conexion;
        }

        public T Ejecutar<T>(Consulta<IContexto, T> consulta)
        {
            return conexion.Ejecutar<T>(transaccion => consulta(new Contexto(transaccion)));
        }
    }

    public class Contexto : IContexto
    {
        public Cs_accspy_pkg Cs_accspy_pkg { get; private set; }

        public Contexto(IDbTransaction transaccion)
        {
            Cs_accspy_pkg = new Cs_accspy_pkg(transaccion);
        }
    }
}
