/*
 * Spin-box control that holds a whole number in a text box. The down and up buttons step it by one
 * inside MinValue..MaxValue. Typed input is limited to digit characters, and any text that fails
 * to parse as an int is replaced with MinValue.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZennoTo.MonitoringManager
{
    /// <summary>
    /// NumericUpDown.xaml の相互作用ロジック
    /// </summary>
    public partial class NumericUpDown : UserControl
    {
        #region フィールド変数
        public int MinValue = 1;
        public int MaxValue = 999;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NumericUpDown()
        {
            InitializeComponent();

            // This runs before any object initializer can set MinValue, so the box always starts
            // at the field's initial 1.
            this.textBox.Text = this.MinValue.ToString();
        }
        #endregion

        #region イベント
        private void buttonDown_Click(object sender, RoutedEventArgs e)
        {
            this.ChangeValue(false);
        }

        private void buttonUp_Click(object sender, RoutedEventArgs e)
        {
            this.ChangeValue(true);
        }
        #endregion

        #region プライベートメソッド
        /// <summary>
        /// 値を変更
        /// </summary>
        /// <param name="isIncrement">増減の方向</param>
        private void ChangeValue(bool isIncrement)
        {
            int val = 0;
            // Blank text resets to MinValue. Non-blank text that fails to parse is left as it is.
            if (this.textBox.Text.Trim().Length > 0)
            {
                if (Int32.TryParse(this.textBox.Text.Trim(), out val))
                {
                    if (isIncrement)
                    {
                        // A step past a bound is ignored rather than clamped: with MaxValue 999,
                        // up on 999 leaves 999; with MinValue 1, down on 1 leaves 1.
                        if (val + 1 <= MaxValue)
                        {
                            this.textBox.Text = (val + 1).ToString();
                        }
                    }
                    else
                    {
                        if (val - 1 >= MinValue)
                        {
                            this.textBox.Text = (val - 1).ToString();
                        }
                    }
                }
            }
            else
            {
                this.textBox.Text = MinValue.ToString();
            }
        }
        #endregion

        private void textBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            int valChk;
            if (!Int32.TryParse(this.textBox.Text, out valChk))
            {
                // Setting Text here raises TextChanged again, but MinValue parses, so the second
                // pass stops. Emptying the box also fails TryParse and resets it.
                this.textBox.Text = this.MinValue.ToString();
            }
        }

        private void textBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the event handled discards the composed text, so non-digit keystrokes never
            // reach the box.
            e.Handled = !this.AreAllValidNumericChars(e.Text);
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// 入力文字チェック
        /// </summary>
        /// <param name="str">入力された文字</param>
        private bool AreAllValidNumericChars(string str)
        {
            bool ret = true;

            int len = str.Length;
            for (int i = 0; i < len; i++)
            {
                char c = str[i];
                // An empty string stays true. Char.IsDigit also accepts Unicode decimal digits
                // beyond 0-9.
                ret &= Char.IsDigit(c);
            }

            return ret;
        }
    }
}
