/*
 * Binding converter that gives true when the bound value's text differs from the converter
 * parameter's text, and false when they match or either is null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Lornevia.SensorIoManagement.SensorMMI
{
    [ValueConversion(typeof(string), typeof(bool))]
    public class PortConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || parameter == null)
                return false;

            string val = value.ToString();
            string param = parameter.ToString();
            if (val == param)
                return false;
            return true;
        }

        /// <summary>
        /// One-way only: converting back always throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new Exception("Cant convert back");
        }
    }
}
