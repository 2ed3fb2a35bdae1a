/*
 * Holds an order with its type, number, carrier and typed lines, and decides whether it can be
 * delivered from the picked quantities of its lines.
 */
using System;
using Dalrazo.Datos.Entidades;
using System.Linq;

namespace Dalrazo.Rf
{
    public static class UtilidadesPedido
    {
        public static Boolean PuedeEntregarse(this IPedido pedido)
        {
            // Returns true at the first line with a nonzero picked quantity; an order with no
            // lines, or with none picked, gives false.
            foreach (ILineaPedido linea in pedido.Lineas)
            {
                if (linea.CantidadPreparada != 0)
                    return true;
            }

            return false;
        }
    }

    public class Pedido<TLineaPedido> : IPedido<TLineaPedido> where TLineaPedido : ILineaPedido
    {
        public String Tipo { get; private set; }
        public Int32 Numero { get; private set; }
        public Transportista Transportista { get; private set; }
        public TLineaPedido[] Lineas { get; private set; }

        /// <summary>
        /// Each read builds a new array by casting the typed lines.
        /// </summary>
        ILineaPedido[] IPedido.Lineas => Lineas.Cast<ILineaPedido>().ToArray();

        public Pedido(String tipo, Int32 numero, Transportista transportista, TLineaPedido[] lineas)
        {
            if (tipo == null) throw new ArgumentNullException("tipo");
            if (lineas == null) throw new ArgumentNullException("lineas");

            Tipo = tipo;
            Numero = numero;
            Transportista = transportista;
            Lineas = lineas;
        }
        /// <summary>
        /// Example: type A and number 15 give A-15.
        /// </summary>
        public override string ToString()
        {
            return $"{Tipo}-{Numero}";
        }
    }
}
