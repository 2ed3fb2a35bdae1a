/*
 * Immutable record whose identity is only Tipo and Numero; Estado and Fecha are carried along but
 * play no part in equality or hashing.
 */
using System;

namespace Dalrazo.Rf
{
    public class AlbaranPed : IEquatable<AlbaranPed>
    {
        public string Tipo { get; private set; }
        public int Numero { get; private set; }
        public string Estado { get; private set; }
        public DateTime Fecha { get; private set; }

        public AlbaranPed(string tipo, int numero, string estado, DateTime fecha)
        {
            this.Tipo = tipo;
            this.Numero = numero;
            this.Estado = estado;
            this.Fecha = fecha;
        }

        public override bool Equals(object obj)
        {
            // The runtime types must match exactly, so an instance of a derived class never equals
            // an AlbaranPed.
            if (obj == null || GetType() != obj.GetType()) return false;
            else return Equals((AlbaranPed)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same two fields Equals compares, keeping equal headers in the same
            // bucket; a null Tipo hashes as 0.
            return (Tipo?.GetHashCode() ?? 0) ^ Numero.GetHashCode();
        }
        /// <summary>
        /// Tipo is compared with string ==, which is ordinal and case-sensitive; a null argument
        /// gives false.
        /// </summary>
        public bool Equals(AlbaranPed otro)
        {
            return !ReferenceEquals(otro, null) && Tipo == otro.Tipo && Numero == otro.Numero;
        }
    }
}
