/*
 * WPF binding converter that exposes a TargetServerType enum value as its integer, for example as
 * a list index.
 */
using System;
using System.Windows.Data;
using System.Windows;

using ZennoTo.BaseComponents;

namespace ZennoTo.MonitoringManager.Converters
{
    public class TargetServerTypeToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is TargetServerType)
            {
                return (int)(TargetServerType)value;
            }
            // UnsetValue makes the binding fall back to its FallbackValue or the property default
            // when the source is null or another type.
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing only succeeds when value is a boxed value of the matching type; null throws
            // NullReferenceException.
            return (TargetServerType)value;
        }
    }
}
