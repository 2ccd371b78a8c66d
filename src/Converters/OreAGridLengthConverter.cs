/*
 * Turns an hour count into a star-sized GridLength so that grid columns or rows share space in
 * proportion to their hours. It converts in one direction only.
 */
using System.Windows;

namespace ZalbeZo.Converters;

/// <summary>Converte le ore (int) in una <see cref="GridLength"/> proporzionale (a stella).
/// Valori non validi o negativi ⇒ 0.</summary>
public class OreAGridLengthConverter : System.Windows.Data.IValueConverter
{
    public object Convert(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
    {
        int ore = 0;
        if (value is int i)
        {
            // Negative values are clamped to 0, and non-int values keep the initial 0. For
            // example, values 3 and 1 give 3* and 1*, so the two columns take 75% and 25% of the
            // width.
            ore = Math.Max(i, 0);
        }

        return new GridLength(ore, GridUnitType.Star);
    }

    public object ConvertBack(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
