using System;
using System.Windows.Data;

namespace LormeRia.Converters
{
    /// <summary>
    /// Despite the declared int type, only the string "1" maps to true; any other value, including
    /// the integer 1 or null, gives false.
    /// </summary>
    [ValueConversion(typeof(int), typeof(bool))]
    public class IntToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string val = value as string;

            if (val != null)
            {
                return val.Equals("1");
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // ConvertBack writes strings, so the bound property keeps its "1"/"0" form.
            bool? val = value as bool?;

            if (val.HasValue && val.Value)
            {
                // whenever the property is updated to TRUE, then return value 1
                return "1";
            }

            // whenever the property is updated to FALSE or NULL, then return value 0.
            return "0";
        }
    }
}
