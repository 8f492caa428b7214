/*
 * Passes a TargetServerOSType to the view as its integer value and back again. Convert returns
 * DependencyProperty.UnsetValue for anything else. ConvertBack unboxes straight to the enum, so it
 * needs a boxed integer the enum can be unboxed from, such as the one Convert produced.
 */
using System;
using System.Windows.Data;
using ZennoTo.BaseComponents;

namespace ZennoTo.MonitoringManager.Converters
{
    #region TargetServerOSTypeToIntConverter
    internal class TargetServerOSTypeToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is TargetServerOSType)
            {
                return (int)(TargetServerOSType)value;
            }

            return System.Windows.DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            return (TargetServerOSType)value;
        }

    }
    #endregion
}
