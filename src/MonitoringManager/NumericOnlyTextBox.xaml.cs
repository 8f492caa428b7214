/*
 * A WPF user control that keeps its text box holding an integer: typed text containing any
 * non-digit is rejected before it arrives, and any change leaving text that int.TryParse rejects
 * is replaced with "0".
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZennoTo.MonitoringManager
{
  /// <summary>
  /// 整数値入力テキストボックス
  /// </summary>
  public partial class NumericOnlyTextBox : UserControl
  {
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public NumericOnlyTextBox()
    {
      InitializeComponent();
    }


    /// <summary>
    /// textBox_TextChanged
    /// 数値としてパースできなかったら0に戻す
    /// </summary>
    private void textBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      int val = 0;

      if(!int.TryParse(textBox.Text, out val))  {
        // Cleared text, or digits beyond int.MaxValue such as "3000000000", become "0"; this
        // assignment raises TextChanged again, which stops because "0" parses.
        textBox.Text = "0";
      }
    }


    /// <summary>
    /// textBox_PreviewTextInput
    /// 入力は0-9のみ
    /// </summary>
    private void textBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
      // A composition like "1a" is dropped whole, not partly.
      e.Handled = !AreAllValidNumericChars(e.Text);
      base.OnPreviewTextInput(e);
    }


    /// <summary>
    /// AreAllValidNumericChars
    /// </summary>
    private bool AreAllValidNumericChars(string str)
    {
      bool ret = true;

      for(int len = str.Length, i=0; i < len; i++) {
        Char c = str[i];
        // An empty string yields true.
        ret &= Char.IsDigit(c);
      }

      return ret;
    }
  }
}
