namespace Dalrazo.Datos.Entidades
{
    public class Almacen
    {
        public string Codigo { get; private set; }
        public string Descripcion { get; private set; }

        public Almacen(string codigo, string descripcion)
        {
            Codigo = codigo;
            Descripcion = descripcion;
        }
    }

    public class Articulo
    {
        public string Codigo { get; private set; }
        public string PrimeraUnidad { get; private set; }
        public string SegundaUnidad { get; private set; }
        public bool TieneControlLotes { get; private set; }
        public bool TieneControlUbicaciones { get; private set; }

        public Articulo(string codigo, string primeraUnidad, string segundaUnidad, bool tieneControlLotes, bool tieneControlUbicaciones)
        {
            Codigo = codigo;
            PrimeraUnidad = primeraUnidad;
            SegundaUnidad = segundaUnidad;
            TieneControlLotes = tieneControlLotes;
            TieneControlUbicaciones = tieneControlUbicaciones;
        }
    }

    /// <summary>
    /// A location of a warehouse; two with the same code are the same location. Stock kept with
    /// no location control stands under Asterisco.
    /// </summary>
    public sealed class Ubicacion
    {
        public static readonly Ubicacion Asterisco = new Ubicacion("*");

        public string Codigo { get; private set; }

        Ubicacion(string codigo)
        {
            Codigo = codigo;
        }

        public static Ubicacion Crear(string codigo)
        {
            return new Ubicacion(codigo);
        }

        public override bool Equals(object obj)
        {
            var otra = obj as Ubicacion;
            return otra != null && Codigo == otra.Codigo;
        }

        public override int GetHashCode()
        {
            return Codigo == null ? 0 : Codigo.GetHashCode();
        }

        public static bool operator ==(Ubicacion una, Ubicacion otra)
        {
            return Equals(una, otra);
        }

        public static bool operator !=(Ubicacion una, Ubicacion otra)
        {
            return !Equals(una, otra);
        }
    }

    /// <summary>
    /// A lot of an item; two with the same code are the same lot. Stock kept with no lot control
    /// stands under Asterisco.
    /// </summary>
    public sealed class Lote
    {
        public static readonly Lote Asterisco = new Lote("*");

        public string Codigo { get; private set; }

        Lote(string codigo)
        {
            Codigo = codigo;
        }

        public static Lote Crear(string codigo)
        {
            return new Lote(codigo);
        }

        public override bool Equals(object obj)
        {
            var otro = obj as Lote;
            return otro != null && Codigo == otro.Codigo;
        }

        public override int GetHashCode()
        {
            return Codigo == null ? 0 : Codigo.GetHashCode();
        }

        public static bool operator ==(Lote uno, Lote otro)
        {
            return Equals(uno, otro);
        }

        public static bool operator !=(Lote uno, Lote otro)
        {
            return !Equals(uno, otro);
        }
    }

    public class Transportista
    {
    }

    /// <summary>
    /// A company parameter and the value it has, or its default.
    /// </summary>
    public class ParametroDalrazo
    {
        public string Nombre { get; private set; }
        public string Valor { get; private set; }

        public ParametroDalrazo(string nombre, string valor)
        {
            Nombre = nombre;
            Valor = valor;
        }
    }
}
