using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalrazo.Collecciones
{
    /// <summary>
    /// List of elements that can be searched by a condition.
    /// </summary>
    public class ListaEnlazable<T> : List<T> where T : class
    {
        /// <summary>
        /// The first element that meets the condition, or null when none does.
        /// </summary>
        public T Buscar(Func<T, bool> condicion)
        {
            return this.FirstOrDefault(condicion);
        }
    }
}
