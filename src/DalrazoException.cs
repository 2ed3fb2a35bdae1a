using System;

namespace Dalrazo
{
    /// <summary>
    /// An error of a database routine, with the name of the routine.
    /// </summary>
    public class DalrazoException : Exception
    {
        public string Funcion { get; private set; }

        public DalrazoException(string mensaje, string funcion)
            : base(mensaje)
        {
            Funcion = funcion;
        }
    }
}
