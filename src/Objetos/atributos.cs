using System;

namespace Dalrazo.Rf.Objetos
{
    /// <summary>
    /// Only delegate types may carry this attribute, at most once each, and it keeps the given name
    /// exactly as passed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Delegate, Inherited = false, AllowMultiple = false)]
    public sealed class NombreAttribute : Attribute
    {
        public String Nombre { get; private set; }

        public NombreAttribute(String p_nombre)
        {
            Nombre = p_nombre;
        }        
    }

    /// <summary>
    /// Each constructor fills one form of size, either a string length or a numeric precision and
    /// scale, and the properties of the other form keep their default of zero.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false, AllowMultiple = false)]
    public class SizeAttribute : Attribute
    {
        public int StringLength { get; private set; }

        public byte NumericPrecision { get; private set; }

        public byte NumericScale { get; private set; }

        /// <summary>
        /// In this string form, NumericPrecision and NumericScale stay 0.
        /// </summary>
        public SizeAttribute(int stringLength)
        {
            StringLength = stringLength;
        }

        /// <summary>
        /// In this numeric form, StringLength stays 0.
        /// </summary>
        public SizeAttribute(byte numericPrecision, byte numericScale)
        {
            NumericPrecision = numericPrecision;
            NumericScale = numericScale;
        }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false, AllowMultiple = false)]
    public sealed class VARCHAR2Attribute : SizeAttribute
    {
        /// <summary>
        /// With no argument, the declared length is 32768.
        /// </summary>
        public VARCHAR2Attribute() : base(32768)
        { }
        
        public VARCHAR2Attribute(int p_longitud) : base(p_longitud) { }        
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false, AllowMultiple = false)]
    public sealed class ROWIDAttribute : SizeAttribute
    {
        /// <summary>
        /// The length is fixed at 18, because no constructor accepts another value.
        /// </summary>
        public ROWIDAttribute() : base(18) { }
    }    

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false, AllowMultiple = false)]
    public sealed class NUMBERAttribute : SizeAttribute
    {
        /// <summary>
        /// With no arguments, precision is 38 and scale is 0; NUMBER(10) gives precision 10 and
        /// scale 0, the same as NUMBER(10, 0).
        /// </summary>
        public NUMBERAttribute() : base(38, 0) { }

        public NUMBERAttribute(byte p_precision) : base(p_precision, 0) { }

        public NUMBERAttribute(byte p_precision, byte p_escala) : base(p_precision, p_escala) { }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false, AllowMultiple = false)]
    public sealed class DATEAttribute : Attribute
    {
        /// <summary>
        /// It carries no values, so its presence on a parameter or return value is its only
        /// information.
        /// </summary>
        public DATEAttribute()
        { }
    }
    
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false, AllowMultiple = false)]
    public sealed class BOOLEANAttribute : Attribute
    {
        /// <summary>
        /// Like DATEAttribute, it is only a marker with no stored values.
        /// </summary>
        public BOOLEANAttribute()
        { }
    }
}
