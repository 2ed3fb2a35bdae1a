/*
 * Checks the Cantidad value type: its arithmetic, its ordering and equality, and its parsing,
 * formatting and conversions. Parsing is tested under the invariant culture, which is set for the
 * test and restored afterwards.
 */
using System;
using System.Globalization;
using Dalrazo.Rf;
using Xunit;

public class Cantidades
{
    [Fact]
    public void Aritmetica_comparacion_e_igualdad()
    {
        // Cantidad takes implicit conversions from both int and decimal.
        Cantidad diez = 10, cuatro = 4m;

        Assert.Equal((Cantidad)14, diez + cuatro);
        Assert.Equal((Cantidad)6, diez - cuatro);
        Assert.Equal((Cantidad)40, diez * cuatro);
        Assert.Equal(2.5m, (decimal)(diez / cuatro));
        Assert.Equal((Cantidad)(-4), -cuatro);
        Assert.True(cuatro < diez && diez >= cuatro && cuatro != diez);
        // Equality ignores the decimal's scale: 1.0 and 1.00 compare equal and give the same hash
        // code.
        Assert.True(new Cantidad(1.0m) == new Cantidad(1.00m));
        Assert.Equal(new Cantidad(1.0m).GetHashCode(), new Cantidad(1.00m).GetHashCode());
        Assert.False(diez.Equals("10"));
        Assert.Equal(-1, ((IComparable)cuatro).CompareTo(diez));
        // The non-generic CompareTo accepts only another Cantidad; a boxed int is refused with
        // ArgumentException.
        Assert.Throws<ArgumentException>(() => ((IComparable)cuatro).CompareTo(4));
        Assert.Throws<DivideByZeroException>(() => diez / (Cantidad)0);
    }

    [Fact]
    public void Lectura_formato_y_conversiones()
    {
        var cultura = CultureInfo.CurrentCulture;
        // The invariant culture makes "12.5" read with a dot as the decimal separator; the finally
        // block restores the caller's culture so that other tests are unaffected.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            Assert.Equal((Cantidad)12.5m, Cantidad.Parse("12.5"));
            Assert.True(Cantidad.TryParse("3", out var tres));
            Assert.Equal((Cantidad)3, tres);
            Assert.False(Cantidad.TryParse("tres", out var mala));
            Assert.Equal((Cantidad)0, mala);
            Assert.Throws<FormatException>(() => Cantidad.Parse("tres"));
            Assert.Equal("12.50", new Cantidad(12.5m).ToString("0.00", CultureInfo.InvariantCulture));
            // ToString without a format keeps the decimal's scale, giving "1.00" rather than "1".
            Assert.Equal("1.00", new Cantidad(1.00m).ToString());
            // Convert works on Cantidad through IConvertible; 12.4 becomes 12 as an int.
            Assert.Equal(12, Convert.ToInt32(new Cantidad(12.4m)));
            Assert.Equal(12.5, Convert.ToDouble(new Cantidad(12.5m)));
        }
        finally
        {
            CultureInfo.CurrentCulture = cultura;
        }
    }
}
