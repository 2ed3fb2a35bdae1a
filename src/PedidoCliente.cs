/*
 * Immutable record identified only by Tipo and Numero, so two instances that differ only in Estado
 * or Fecha compare equal and hash alike.
 */
using System;

namespace Dalrazo.Rf
{
    public class PedidoCliente : IEquatable<PedidoCliente>
    {
        public string Tipo { get; private set; }
        public int Numero { get; private set; }
        public string Estado { get; private set; }
        public DateTime Fecha { get; private set; }

        public PedidoCliente(string tipo, int numero, string estado, DateTime fecha)
        {
            this.Tipo = tipo;
            this.Numero = numero;
            this.Estado = estado;
            this.Fecha = fecha;
        }

        public override bool Equals(object obj)
        {
            // The runtime types must match exactly, so a subclass instance never equals a
            // PedidoCliente.
            if (obj == null || GetType() != obj.GetType()) return false;
            else return Equals((PedidoCliente)obj);
        }

        public override int GetHashCode()
        {
            // Uses the same fields as Equals so that equal orders hash alike; a null Tipo hashes
            // as 0.
            return (Tipo?.GetHashCode() ?? 0) ^ Numero.GetHashCode();
        }
        public bool Equals(PedidoCliente otro)
        {
            // A null argument gives false, and Tipo is compared ordinally and case-sensitively.
            return !ReferenceEquals(otro, null) && Tipo == otro.Tipo && Numero == otro.Numero;
        }
    }
}
