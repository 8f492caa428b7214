/*
 * Converts between int values and strings for WPF bindings. Convert accepts only ints and returns
 * UnsetValue for anything else.
 */
using System;
using System.Windows.Data;

namespace ZennoTo.MonitoringManager.Converters
{
    /// <summary>
    /// [コンバーター] 整数と文字列との型をコンバートしてくれるメソッド郡
    /// </summary>
    public class IntToStringConverter : IValueConverter
    {
        /// <summary>
        /// カスタムコンバート（～に変換）
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                return value.ToString();
            }
            else
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }
        }

        /// <summary>
        /// カスタムバックコンバート（～の値へ戻す）
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Parsing "42" gives 42. Non-numeric text or values beyond the int range throw, and
            // the culture parameter is not used.
            return int.Parse(value.ToString());
        }
    }
}
