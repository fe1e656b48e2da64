/*
 * Maps an integer binding value to one entry of a semicolon-separated list of labels, and returns
 * an empty string whenever the value, the parameter or the index cannot be used.
 */
using System;

namespace 边缘网关lite版配置工具.Converter
{
    internal class int2stringConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || !(value is int))
            {
                return "";
            }
            if (parameter == null)
            {
                return "";
            }
            var parameters = parameter.ToString().Split(';');
            // A parameter without any ';' is taken as a key into the application resources, so a
            // parameter such as "Modes" is looked up there and that resource string is split
            // instead.
            if (parameters.Length == 1)
            {
                var temp = (string)System.Windows.Application.Current.Resources[parameter];
                if (temp != null)
                {
                    parameters = temp.Split(';');
                }
                else
                {
                    return "";
                }
            }

            var index = (int)value;
            // With the parameter "Off;On", a value of 1 gives "On", while 2 or -1 gives "".
            if (index < 0 || index > parameters.Length-1)
            {
                return "";
            }
            return parameters[index];
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null || !(value is Boolean))
            {
                return 0;
            }

            return (bool)value ? 1 : 0;
        }
    }
}
