using System;

using System.Windows.Data;

namespace ZennoTo.MonitoringManager.Converters
{
    /// <summary>
    /// ミリ秒を秒に変換するコンバータ
    /// </summary>
    public class MilliSecToSecondConverter : IValueConverter
    {
        #region IValueConverter メンバ
        /// <summary>
        /// コンバートメソッド
        /// </summary>
        /// <param name="value">変換元の値</param>
        /// <param name="targetType">変換先の型</param>
        /// <param name="parameter">変換用パラメタ</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>変換後の値</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                // Integer division truncates toward zero: 1500 gives 1, 999 gives 0, and -1500
                // gives -1.
                return int.Parse(value.ToString()) / 1000;
            }
            else
            {
                // Any non-int value, including null, returns UnsetValue, so the binding uses its
                // fallback value instead of showing a number.
                return System.Windows.DependencyProperty.UnsetValue;
            }
        }

        /// <summary>
        /// 逆コンバートメソッド(秒をミリ秒に変換)
        /// </summary>
        /// <param name="value">変換元の値</param>
        /// <param name="targetType">変換先の型</param>
        /// <param name="parameter">変換用パラメタ</param>
        /// <param name="culture">カルチャー</param>
        /// <returns>変換後の値</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The shown text must parse as a whole number. "1.5" or empty text throws
            // FormatException. 2 becomes 2000.
            return int.Parse(value.ToString()) * 1000;
        }

        #endregion //IValueConverter メンバ
    }
}
