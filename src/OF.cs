/*
 * Identifies an order by company, type, number and article, and defines value equality over those
 * four members so instances can serve as dictionary or set keys.
 */
using System;
using Dalrazo.Datos.Entidades;
using Dalrazo.Datos;

namespace Dalrazo.Rf
{
    public class OF : IEquatable<OF>
    {
        public IEmpresa Empresa { get; private set; }
        public string Tipo { get; private set; }
        public int Numero { get; private set; }
        public Articulo Articulo { get; private set; }

        #region Constructores

        public OF(IEmpresa empresa, string tipo, int numero, Articulo articulo)
        {
            Empresa = empresa;
            Tipo = tipo;
            Numero = numero;
            Articulo = articulo;
        }

        #endregion

        #region Comparador

        public bool Equals(OF otra)
        {
            // Tipo goes through String.Equals so two null types count as equal; the other members
            // use their own Equals.
            return Empresa.Equals(otra.Empresa)
                   && String.Equals(Tipo, otra.Tipo)
                   && Numero.Equals(otra.Numero)
                   && Articulo.Equals(otra.Articulo);
        }

        public override bool Equals(Object obj)
        {
            // The exact-type check means an instance of a derived type never equals an OF, even
            // with the same four members.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var otra = (OF)obj;
            return Equals(otra);
        }
        
        public override int GetHashCode()
        {
            // Uses the same four fields as Equals, so equal orders always hash alike; a null Tipo
            // hashes as 0.
            return Empresa.GetHashCode() ^ (Tipo?.GetHashCode() ?? 0) ^ Numero.GetHashCode() ^ Articulo.GetHashCode();
        }
        #endregion
    }
}
