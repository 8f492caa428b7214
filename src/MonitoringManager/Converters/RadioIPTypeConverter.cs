/*
 * Converts between an integer IP type and the checked state of two radio buttons; the converter
 * parameter "0" marks the hostname button and any other value marks the IP button. Convert returns
 * true when the value equals that button's type. ConvertBack turns checked into the button's own
 * type and unchecked into the other type. Input of the wrong kind yields
 * DependencyProperty.UnsetValue.
 */
using System;
using System.Windows.Data;
using ZennoTo.BaseComponents;

namespace ZennoTo.MonitoringManager.Converters
{
    #region RadioIPTypeConverter
    public class RadioIPTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                if (parameter.ToString() == "0")
                {
                    return ((int)value == (int)IPType.Hostname ? true : false);
                }
                else
                {
                    return ((int)value == (int)IPType.IP ? true : false);
                }
            }

            return System.Windows.DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // A boxed bool matches bool?, so a plain checked state passes this test; null does not
            // and yields UnsetValue.
            if (value is bool?)
            {
                if (parameter.ToString() == "0")
                {
                    bool? isValue = (bool?)value;
                    return (isValue == true ? (int)IPType.Hostname : (int)IPType.IP);
                }
                else
                {
                    bool? isValue = (bool?)value;
                    return (isValue == true ? (int)IPType.IP : (int)IPType.Hostname);
                }
            }

            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
    #endregion
}
