/*
 * Cantidad wraps a single decimal and gives it number-like value behaviour: arithmetic,
 * comparison, equality, hashing, ordering, formatting and conversions all forward to that decimal.
 * Implicit conversions from int and decimal, and back to decimal, let it mix freely with plain
 * numbers. Parse and TryParse build one from text through decimal parsing. Arithmetic operators
 * return new values and nothing is shared between instances.
 */
using System;

namespace Dalrazo.Rf {
    #region Cantidad
    [Serializable]
    public struct Cantidad : ICloneable, IEquatable<Cantidad>, IComparable, IComparable<Cantidad> ,
        IFormattable, IConvertible {

        /// <summary>
        /// The only state; default(Cantidad) holds 0m, and every comparison, hash and equality test
        /// is based on this value alone.
        /// </summary>
        private decimal valor;

        #region Constructores
        public Cantidad(Cantidad otro) {
            this.valor = otro.valor;
        }

        public Cantidad(int valor) {
            this.valor = valor;
        }

        public Cantidad(decimal valor) {
            this.valor = valor;
        }
        #endregion

        #region Métodos de object redefinidos
        /// <summary>
        /// A boxed decimal is not a Cantidad, so Equals((object)5m) is false even though cantidad
        /// == 5m is true through the implicit conversion; null also gives false.
        /// </summary>
        public override bool Equals(object obj) {
            if (!(obj is Cantidad)) return false;
            Cantidad otro = (Cantidad)obj;
            return Equals(otro);
        }

        /// <summary>
        /// Decimal equality ignores trailing zeros (1.0m equals 1.00m) and decimal's hash agrees
        /// with that, so this hash stays consistent with Equals.
        /// </summary>
        public override int GetHashCode() {
            return valor.GetHashCode();
        }

        /// <summary>
        /// Uses the current culture and keeps the decimal's scale, so 1.50m prints as "1.50" and
        /// not "1.5".
        /// </summary>
        public override string ToString() {
            return valor.ToString();
        }
        #endregion

        #region Operadores
        public static Cantidad operator +(Cantidad una, Cantidad otra) {
            return new Cantidad(una.valor + otra.valor);
        }

        public static Cantidad operator -(Cantidad una, Cantidad otra) {
            return new Cantidad(una.valor - otra.valor);
        }

        public static Cantidad operator *(Cantidad una, Cantidad otra) {
            return new Cantidad(una.valor * otra.valor);
        }

        /// <summary>
        /// Decimal arithmetic does not wrap: dividing by zero throws DivideByZeroException, and
        /// results too large for decimal throw OverflowException in all four operators.
        /// </summary>
        public static Cantidad operator /(Cantidad una, Cantidad otra) {
            return new Cantidad(una.valor / otra.valor);
        }

        public static Cantidad operator -(Cantidad una) {
            return new Cantidad(-una.valor);
        }

        public static Cantidad operator +(Cantidad una) {
            return una;
        }

        public static bool operator <(Cantidad una, Cantidad otra) {
            return una.valor < otra.valor;
        }

        public static bool operator <=(Cantidad una, Cantidad otra) {
            return una.valor <= otra.valor;
        }

        public static bool operator ==(Cantidad una, Cantidad otra) {
            return una.valor == otra.valor;
        }

        public static bool operator !=(Cantidad una, Cantidad otra) {
            return una.valor != otra.valor;
        }

        public static bool operator >(Cantidad una, Cantidad otra) {
            return una.valor > otra.valor;
        }

        public static bool operator >=(Cantidad una, Cantidad otra) {
            return una.valor >= otra.valor;
        }
        #endregion

        #region ICloneable Members

        object ICloneable.Clone() {
            return Clone();
        }

        /// <summary>
        /// Copying the struct already duplicates valor, so the result is equal to this instance but
        /// independent of it.
        /// </summary>
        public Cantidad Clone() {
            return new Cantidad(valor);
        }

        #endregion

        #region IEquatable<Cantidad> Members

        public bool Equals(Cantidad otro) {
            return valor == otro.valor;
        }

        #endregion

        #region IComparable Members

        int IComparable.CompareTo(object obj) {

            // Null and any other type, including a plain decimal, throw here instead of returning
            // an ordering.
            if (!(obj is Cantidad)) throw new ArgumentException("No son comparables");

            Cantidad otro = (Cantidad)obj;
            return CompareTo(otro);
        }

        public int CompareTo(Cantidad otro) {
            return this.valor.CompareTo(otro.valor);
        }

        #endregion

        #region IFormattable Members

        public string ToString(string format, IFormatProvider formatProvider) {
            return ((IFormattable)valor).ToString(format, formatProvider);
        }

        #endregion

        #region IConvertible Members

        /// <summary>
        /// Reports Object rather than Decimal, although every conversion below forwards to the
        /// underlying decimal.
        /// </summary>
        TypeCode IConvertible.GetTypeCode() {
            return TypeCode.Object;
        }

        /// <summary>
        /// True for any nonzero value, false for zero.
        /// </summary>
        bool IConvertible.ToBoolean(IFormatProvider provider) {
            return ((IConvertible)valor).ToBoolean(provider);
        }

        byte IConvertible.ToByte(IFormatProvider provider) {
            return ((IConvertible)valor).ToByte(provider);
        }

        /// <summary>
        /// Decimal does not support this conversion and throws InvalidCastException; ToDateTime
        /// below behaves the same.
        /// </summary>
        char IConvertible.ToChar(IFormatProvider provider) {
            return ((IConvertible)valor).ToChar(provider);
        }

        DateTime IConvertible.ToDateTime(IFormatProvider provider) {
            return ((IConvertible)valor).ToDateTime(provider);
        }

        decimal IConvertible.ToDecimal(IFormatProvider provider) {
            return ((IConvertible)valor).ToDecimal(provider);
        }

        double IConvertible.ToDouble(IFormatProvider provider) {
            return ((IConvertible)valor).ToDouble(provider);
        }

        short IConvertible.ToInt16(IFormatProvider provider) {
            return ((IConvertible)valor).ToInt16(provider);
        }

        /// <summary>
        /// The integer conversions round to the nearest integer with ties to even (2.5 becomes 2,
        /// 3.5 becomes 4) and throw OverflowException when the value is outside the target range.
        /// </summary>
        int IConvertible.ToInt32(IFormatProvider provider) {
            return ((IConvertible)valor).ToInt32(provider);
        }

        long IConvertible.ToInt64(IFormatProvider provider) {
            return ((IConvertible)valor).ToInt64(provider);
        }

        sbyte IConvertible.ToSByte(IFormatProvider provider) {
            return ((IConvertible)valor).ToSByte(provider);
        }

        float IConvertible.ToSingle(IFormatProvider provider) {
            return ((IConvertible)valor).ToSingle(provider);
        }

        string IConvertible.ToString(IFormatProvider provider) {
            return ((IConvertible)valor).ToString(provider);
        }

        object IConvertible.ToType(Type conversionType, IFormatProvider provider) {
            return ((IConvertible)valor).ToType(conversionType, provider);
        }

        ushort IConvertible.ToUInt16(IFormatProvider provider) {
            return ((IConvertible)valor).ToUInt16(provider);
        }

        uint IConvertible.ToUInt32(IFormatProvider provider) {
            return ((IConvertible)valor).ToUInt32(provider);
        }

        ulong IConvertible.ToUInt64(IFormatProvider provider) {
            return ((IConvertible)valor).ToUInt64(provider);
        }
        #endregion

        #region Operadores de Conversión
        /// <summary>
        /// Every int fits exactly in a decimal, so this conversion loses nothing.
        /// </summary>
        public static implicit operator Cantidad(int valor) {
            return new Cantidad(valor);
        }

        public static implicit operator Cantidad(decimal valor) {
            return new Cantidad(valor);
        }

        /// <summary>
        /// Lets a Cantidad be passed wherever a decimal is expected, and also makes mixed
        /// expressions such as cantidad == 5m compile.
        /// </summary>
        public static implicit operator decimal(Cantidad una) {
            return una.valor;
        }
        #endregion

        #region Métodos estáticos
        /// <summary>
        /// Parses with the current culture; null throws ArgumentNullException and malformed text
        /// throws FormatException.
        /// </summary>
        public static Cantidad Parse(string s) {
            decimal d = decimal.Parse(s);
            return new Cantidad(d);
        }

        public static bool TryParse(string s, out Cantidad cantidad) {
            decimal d;
            bool correcto = decimal.TryParse(s, out d);
            // When parsing fails, d is 0, so cantidad is set to zero; callers must check the
            // returned flag to tell this apart from a real "0".
            cantidad = new Cantidad(d);
            return correcto;
        }
        #endregion
    }
    #endregion
}
