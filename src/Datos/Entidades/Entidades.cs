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
    /// Something known by its code alone: two of the same class with the same code are the same.
    /// </summary>
    public abstract class EntidadCodificada
    {
        public string Codigo { get; private set; }

        protected EntidadCodificada(string codigo)
        {
            Codigo = codigo;
        }

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == GetType() && Codigo == ((EntidadCodificada)obj).Codigo;
        }

        public override int GetHashCode()
        {
            return Codigo == null ? 0 : Codigo.GetHashCode();
        }

        public static bool operator ==(EntidadCodificada una, EntidadCodificada otra)
        {
            return Equals(una, otra);
        }

        public static bool operator !=(EntidadCodificada una, EntidadCodificada otra)
        {
            return !Equals(una, otra);
        }
    }

    /// <summary>
    /// A location of a warehouse. Stock kept with no location control stands under Asterisco.
    /// </summary>
    public sealed class Ubicacion : EntidadCodificada
    {
        public static readonly Ubicacion Asterisco = Crear("*");

        Ubicacion(string codigo) : base(codigo)
        {
        }

        public static Ubicacion Crear(string codigo)
        {
            return new Ubicacion(codigo);
        }
    }

    /// <summary>
    /// A lot of an item. Stock kept with no lot control stands under Asterisco.
    /// </summary>
    public sealed class Lote : EntidadCodificada
    {
        public static readonly Lote Asterisco = Crear("*");

        Lote(string codigo) : base(codigo)
        {
        }

        public static Lote Crear(string codigo)
        {
            return new Lote(codigo);
        }
    }

    public class Transportista
    {
    }

    /// <summary>
    /// The value that a company parameter has, or its default.
    /// </summary>
    public class ParametroDalrazo
    {
        public string Valor { get; private set; }

        public ParametroDalrazo(string valor)
        {
            Valor = valor;
        }
    }
}
