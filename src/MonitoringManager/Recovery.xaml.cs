/*
 * A WPF user control that edits the recovery step of an MMAction: none, reboot, start a process,
 * restart a service, or call a class in a custom DLL. LoadSetting fills the controls from
 * ActionSetting's RecoveryType and its '|'-separated RecoveryInformation, then attaches change
 * handlers that raise SettingChanged. HasFailedInput checks the fields of the chosen type and
 * reports the first problem in a message box, and StockSetting writes the controls back into
 * ActionSetting in the same '|' format. The recovery type combo's index decides which detail row
 * is open, and rows grow or shrink through height animations. ActionSetting must be set before
 * LoadSetting; LoadSetting and StockSetting do nothing while it is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

using ZennoTo.BaseComponents;
using ZennoTo.MonitoringManager.Global;

using ZennoTo.MonitoringManager.Works;

namespace ZennoTo.MonitoringManager
{
    /// <summary>
    /// Recovery.xaml の相互作用ロジック
    /// </summary>
    public partial class Recovery : UserControl
    {
        /// <summary>
        /// All three detail rows share this open animation. Each Start...RowAnimation method
        /// overwrites its To with that row's height (process 120, service 40, custom 80) just
        /// before starting it, so the 40 set in InitializeAnimation is only a starting value.
        /// </summary>
        GridLengthAnimation m_openAnimation = new GridLengthAnimation();
        /// <summary>
        /// The close animation takes whichever row it is applied to down to height 0, so only the
        /// open row takes up space.
        /// </summary>
        GridLengthAnimation m_closeAnimation = new GridLengthAnimation();

        /// <summary>
        /// ActionSetting プロパティを取得または設定します。
        /// </summary>
        public MMAction ActionSetting { get; set; }

        /// <summary>
        /// 設定が変更された時に発生するイベント
        /// </summary>
        public event ManagerGlobal.ActionSettingChangedEventHandler SettingChanged;

        /// <summary>
        /// Set by the Loaded handler. Until then comboRecoveryType_SelectionChanged ignores
        /// selection changes, so setting the index before the control is shown neither animates nor
        /// raises SettingChanged.
        /// </summary>
        bool m_isLoaded = false;

        public Recovery()
        {
            // InitializeComponent must run first, because the next two calls use the named combo
            // box and rows it creates.
            InitializeComponent();
            InitializeAnimation();
            SetMaxLengthForCombobox();
        }

        /// <summary>
        /// DLL名入力テキストボックスの最大入力文字数設定をセットする。
        /// </summary>
        private void SetMaxLengthForCombobox()
        {
            try
            {
                // The editable text box is part of the combo's template and can only be found once
                // the template is applied, so the lookup waits for the Loaded event. The try only
                // covers attaching the handler; the handler itself runs later, outside it.
                comboCustomDll.Loaded += (sender, args) =>
                {
                    // エディタ ボックス テキスト
                    TextBox tb = comboCustomDll.Template.FindName("PART_EditableTextBox", comboCustomDll) as TextBox;
                    if (tb != null)
                    {
                        // Caps a typed DLL name at 256 characters. If the template part is not
                        // found, the combo has no limit.
                        tb.MaxLength = 256;
                    }
                };
            }
            catch { }
        }
        /// <summary>
        /// アニメーション設定
        /// </summary>
        void InitializeAnimation()
        {
            // プロセス行展開アニメーション
            m_openAnimation.FillBehavior = FillBehavior.HoldEnd;
            m_openAnimation.To = 40;
            // Both animations run for 300 ms. HoldEnd keeps the final height after they finish
            // instead of returning to the row's declared height.
            m_openAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(300));

            // プロセス行格納アニメーション
            m_closeAnimation.FillBehavior = FillBehavior.HoldEnd;
            m_closeAnimation.To = 0;
            m_closeAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(300));
        }

        /// <summary>
        /// 設定情報を読み込み、画面の状態を設定する
        /// </summary>
        public void LoadSetting()
        {
            // With no setting the controls stay empty and no change handlers are attached, so
            // later edits raise no SettingChanged.
            if (this.ActionSetting == null)
            {
                return;
            }

            // カスタムDLLコンボボックス作成
            List<string> dllList = App.g_ManagerMain.GetCustomDllList(ManagerMain.CutomDLLType.Recovery);
            // Clearing first keeps the DLL list from holding entries twice when LoadSetting runs
            // again.
            comboCustomDll.Items.Clear();
            foreach (string s in dllList)
            {
                comboCustomDll.Items.Add(s);
            }

            // コンボの項目を選択
            switch (this.ActionSetting.RecoveryType)
            {
                case RecoveryType.None:
                    {
                        comboRecoveryType.SelectedIndex = 0;
                        break;
                    }
                case RecoveryType.Reboot:
                    {
                        comboRecoveryType.SelectedIndex = 1;
                        break;
                    }
                case RecoveryType.ProcessStart:
                    {
                        if (this.ActionSetting.RecoveryInformation.Length > 0)
                        {
                            // For a process start, StockSetting writes RecoveryInformation as
                            // "file|arguments|wait ms|1", for example "app.exe|-r|5000|1", and
                            // this splits it back into those fields.
                            string[] inf = this.ActionSetting.RecoveryInformation.Split('|');
                            // With fewer than four fields the process controls are left as they
                            // are, but the process start entry is still selected below.
                            if (inf.Length >= 4)
                            {
                                textProcess.Text = inf[0];
                                textProcessArgs.Text = inf[1];

                                int waitMilliSec = 0;
                                // If the wait value does not parse, the checkbox and the wait box
                                // are left unchanged.
                                if (int.TryParse(inf[2], out waitMilliSec))
                                {
                                    if (waitMilliSec <= 0)
                                    {
                                        checkWaitProcess.IsChecked = false;
                                        numProcessWaitTime.textBox.Text = "0";
                                    }
                                    else
                                    {
                                        checkWaitProcess.IsChecked = true;
                                        // The stored wait is in milliseconds and the box shows
                                        // whole seconds. 5000 shows as 5, and integer division
                                        // turns 1500 into 1.
                                        numProcessWaitTime.textBox.Text = (waitMilliSec / 1000).ToString();
                                    }
                                }
                            }
                        }
                        comboRecoveryType.SelectedIndex = 2;
                        break;
                    }
                case RecoveryType.ServiceRestart:
                    {
                        textService.Text = this.ActionSetting.RecoveryInformation;
                        comboRecoveryType.SelectedIndex = 3;
                        break;
                    }
                case RecoveryType.SQLServerMirroringFailover:
                    {
                        // This type has no combo entry of its own, so it is shown as the none
                        // entry. StockSetting then saves index 0 as RecoveryType.None.
                        comboRecoveryType.SelectedIndex = 0;
                        break;
                    }
                case RecoveryType.Custom:
                    {
                        if (this.ActionSetting.RecoveryInformation.Length > 0)
                        {
                            // Custom information is "dll|namespace.class", for example
                            // "Recovery.dll|Sample.RecoveryClass". With fewer than two fields both
                            // boxes are left as they are.
                            string[] inf = this.ActionSetting.RecoveryInformation.Split('|');
                            if (inf.Length >= 2)
                            {
                                comboCustomDll.Text = inf[0];
                                textCustomClass.Text = inf[1];
                            }
                        }
                        comboRecoveryType.SelectedIndex = 4;
                        break;
                    }
            }

            // このプロセスの設定変更をバインドする
            textProcess.TextChanged += new System.Windows.Controls.TextChangedEventHandler(ValueChanged);
            textProcessArgs.TextChanged += new System.Windows.Controls.TextChangedEventHandler(ValueChanged);
            checkWaitProcess.Checked += new System.Windows.RoutedEventHandler(ValueChanged);
            checkWaitProcess.Unchecked += new System.Windows.RoutedEventHandler(ValueChanged);
            numProcessWaitTime.textBox.TextChanged += new System.Windows.Controls.TextChangedEventHandler(ValueChanged);
            textService.TextChanged += new System.Windows.Controls.TextChangedEventHandler(ValueChanged);
            comboCustomDll.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(ValueChanged);
            // Typing a DLL name into the editable combo leaves the selection unchanged, so
            // SelectionChanged alone does not report it. The inner text box marks TextInput handled,
            // so handled events are asked for.
            comboCustomDll.AddHandler(UIElement.TextInputEvent, new TextCompositionEventHandler(ValueChanged), true);
            textCustomClass.TextChanged += new System.Windows.Controls.TextChangedEventHandler(ValueChanged);
            // StartAnimationsByRecoveryType runs next, so the row for the loaded type opens and
            // the others close, even though the selection handler ignores changes made before the
            // Loaded event.
            comboRecoveryType.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(ValueChanged);

            // アニメーションを開始
            StartAnimationsByRecoveryType();
        }
        /// <summary>
        /// 画面の値が変更された時に親オブジェクトへ通知する
        /// </summary>
        private void ValueChanged(object sender, EventArgs e)
        {
            // 設定更新イベントがあるか？
            if (this.SettingChanged != null)
            {
                // 親オブジェクトへ設定変更を通知する。
                this.SettingChanged();
            }
        }
        /// <summary>
        /// 画面の状態を設定情報に反映
        /// </summary>
        public void StockSetting()
        {
            // 設定情報が無い場合は何もしない
            if (this.ActionSetting == null)
            {
                // Nothing is written when there is no setting to write into.
                return;
            }

            // Each case sets RecoveryType, rewrites RecoveryInformation in the format LoadSetting
            // parses, and sets Recovery to the enum's name, for example "ServiceRestart". An index
            // outside 0 to 4, such as -1 with nothing selected, leaves the setting unchanged.
            switch (comboRecoveryType.SelectedIndex)
            {
                case 0: // 未設定
                    {
                        this.ActionSetting.RecoveryType = RecoveryType.None;
                        // Types without details store an empty string, which drops any earlier
                        // process, service or custom information.
                        this.ActionSetting.RecoveryInformation = string.Empty;
                        this.ActionSetting.Recovery = this.ActionSetting.RecoveryType.ToString();   // 旧バージョンの互換性
                        break;
                    }
                case 1: // 再起動
                    {
                        this.ActionSetting.RecoveryType = RecoveryType.Reboot;
                        this.ActionSetting.RecoveryInformation = string.Empty;
                        this.ActionSetting.Recovery = this.ActionSetting.RecoveryType.ToString();   // 旧バージョンの互換性
                        break;
                    }
                case 2: // プロセス起動
                    {
                        this.ActionSetting.RecoveryType = RecoveryType.ProcessStart;
                        // Trimmed file and arguments, then the wait in milliseconds, then a fixed
                        // fourth field of 1. A checked box with 5 in the wait box gives
                        // "app.exe|-r|5000|1". The wait text is parsed with int.Parse only when
                        // the box is checked; an unchecked box stores 0 whatever the wait box
                        // holds.
                        this.ActionSetting.RecoveryInformation = string.Format("{0}|{1}|{2}|1",
                                            textProcess.Text.Trim(),
                                            textProcessArgs.Text.Trim(),
                                            (checkWaitProcess.IsChecked.GetValueOrDefault() && checkWaitProcess.IsChecked.HasValue ? int.Parse(numProcessWaitTime.textBox.Text.Trim()) * 1000 : 0)
                                            );
                        this.ActionSetting.Recovery = this.ActionSetting.RecoveryType.ToString();   // 旧バージョンの互換性
                        break;
                    }
                case 3: // サービス再起動
                    {
                        this.ActionSetting.RecoveryType = RecoveryType.ServiceRestart;
                        // The service name is the whole RecoveryInformation, with no '|' fields,
                        // which matches how LoadSetting reads it back.
                        this.ActionSetting.RecoveryInformation = textService.Text.Trim();
                        this.ActionSetting.Recovery = this.ActionSetting.RecoveryType.ToString();   // 旧バージョンの互換性
                        break;
                    }
                case 4: // カスタム
                    {
                        this.ActionSetting.RecoveryType = RecoveryType.Custom;
                        string dllName = string.Empty;
                        // A null combo text is stored as an empty DLL name, giving
                        // "|Sample.RecoveryClass".
                        if (comboCustomDll.Text != null)
                        {
                            dllName = comboCustomDll.Text.Trim();
                        }
                        // For example, DLL "Recovery.dll" and class "Sample.RecoveryClass" are
                        // stored as "Recovery.dll|Sample.RecoveryClass".
                        this.ActionSetting.RecoveryInformation = string.Format("{0}|{1}",
                                            dllName,
                                            textCustomClass.Text.Trim()
                                            );
                        this.ActionSetting.Recovery = this.ActionSetting.RecoveryType.ToString();   // 旧バージョンの互換性
                        break;
                    }
            }
        }

        /// <summary>
        /// 画面の状態が正しくない場合に警告を出す。
        /// </summary>
        /// <returns></returns>
        public bool HasFailedInput()
        {
            // InputChecker supplies the file-name and numeric checks, and the list of characters
            // shown in the file-name message.
            InputChecker errorChecker = new InputChecker();

            // The first problem found for the selected type is shown in a message box titled with
            // the action's name, and the method returns true. If no check fails it returns false,
            // which is always the case for indexes 0 and 1 because they have no fields.
            switch (comboRecoveryType.SelectedIndex)
            {
                case 2: // プロセス起動
                    {
                        // The checks run in order and stop at the first failure: empty file, then
                        // file-name characters, then '|' in the arguments, then the wait time.
                        if (this.textProcess.Text.Trim().Length <= 0)
                        {
                            System.Windows.MessageBox.Show(string.Format("[{0}]\r\n実行ファイルを入力してください。", this.ActionSetting.Name),
                                                            "ZennoTo",
                                                            System.Windows.MessageBoxButton.OK,
                                                            System.Windows.MessageBoxImage.Asterisk);
                            return true;
                        }
                        else if (!errorChecker.CheckFileName(this.textProcess.Text, false))
                        {
                            System.Windows.MessageBox.Show(string.Format("[{0}]\r\n実行ファイルが正しくありません。以下の文字は使用できません。\r\n{1}", this.ActionSetting.Name, errorChecker.INVALID_STRING_FILE),
                                                            "ZennoTo",
                                                            System.Windows.MessageBoxButton.OK,
                                                            System.Windows.MessageBoxImage.Asterisk);
                            return true;
                        }
                        // '|' separates the stored fields, so it can't stand in the arguments.
                        else if (this.textProcessArgs.Text.Contains("|"))
                        {
                            System.Windows.MessageBox.Show(string.Format("[{0}]\r\n引数に | は使用できません。", this.ActionSetting.Name),
                                                            "ZennoTo",
                                                            System.Windows.MessageBoxButton.OK,
                                                            System.Windows.MessageBoxImage.Asterisk);
                            return true;
                        }
                        else if (!errorChecker.CheckNumeric(numProcessWaitTime.textBox.Text, false))
                        {
                            System.Windows.MessageBox.Show(string.Format("[{0}]\r\nプロセス待機時間が正しくありません。", this.ActionSetting.Name),
                                                            "ZennoTo",
                                                            System.Windows.MessageBoxButton.OK,
                                                            System.Windows.MessageBoxImage.Asterisk);
                            return true;
                        }
                        break;
                    }
                case 3: // サービス再起動
                    {
                        // Only emptiness is checked for the service name.
                        if (this.textService.Text.Trim().Length <= 0)
                        {
                            System.Windows.MessageBox.Show(string.Format("[{0}]\r\nサービス名を入力してください。", this.ActionSetting.Name),
                                                            "ZennoTo",
                                                            System.Windows.MessageBoxButton.OK,
                                                            System.Windows.MessageBoxImage.Asterisk);
                            return true;
                        }
                        break;
                    }
                case 4: // カスタム
                    {
                        // This check also sets ActionSetting.RecoveryType to Custom, whether or
                        // not the input then passes.
                        this.ActionSetting.RecoveryType = RecoveryType.Custom;
                        string dllName = string.Empty;
                        if (comboCustomDll.Text != null)
                        {
                            dllName = comboCustomDll.Text.Trim();
                        }
                        if (dllName.Trim().Length <= 0)
                        {
                            System.Windows.MessageBox.Show(string.Format("[{0}]\r\nDLL名を入力してください。", this.ActionSetting.Name),
                                                            "ZennoTo",
                                                            System.Windows.MessageBoxButton.OK,
                                                            System.Windows.MessageBoxImage.Asterisk);
                            return true;
                        }
                        else if (dllName.Contains("|"))
                        {
                            System.Windows.MessageBox.Show(string.Format("[{0}]\r\nDLL名に | は使用できません。", this.ActionSetting.Name),
                                                            "ZennoTo",
                                                            System.Windows.MessageBoxButton.OK,
                                                            System.Windows.MessageBoxImage.Asterisk);
                            return true;
                        }
                        if (textCustomClass.Text.Trim().Length <= 0)
                        {
                            System.Windows.MessageBox.Show(string.Format("[{0}]\r\n名前空間とクラス名を入力してください。", this.ActionSetting.Name),
                                                            "ZennoTo",
                                                            System.Windows.MessageBoxButton.OK,
                                                            System.Windows.MessageBoxImage.Asterisk);
                            return true;
                        }
                        else if (textCustomClass.Text.Contains("|"))
                        {
                            System.Windows.MessageBox.Show(string.Format("[{0}]\r\n名前空間とクラス名に | は使用できません。", this.ActionSetting.Name),
                                                            "ZennoTo",
                                                            System.Windows.MessageBoxButton.OK,
                                                            System.Windows.MessageBoxImage.Asterisk);
                            return true;
                        }
                        break;
                    }
            }
            // No check failed, or the selected type has no fields to check.
            return false;
        }
        /// <summary>
        /// プロセス設定行の展開・格納アニメーション
        /// </summary>
        /// <param name="isOpen"></param>
        void StartProcessRowAnimation(bool isOpen)
        {
            // Set right before BeginAnimation so the shared open animation targets this row's
            // height. Closing uses the separate close animation and does not depend on this value.
            m_openAnimation.To = 120;
            rowProcess.BeginAnimation(RowDefinition.HeightProperty, isOpen ? m_openAnimation : m_closeAnimation);
        }

        /// <summary>
        /// サービス設定行の展開・格納アニメーション
        /// </summary>
        /// <param name="isOpen"></param>
        void StartServiceRowAnimation(bool isOpen)
        {
            m_openAnimation.To = 40;
            rowService.BeginAnimation(RowDefinition.HeightProperty, isOpen ? m_openAnimation : m_closeAnimation);
        }
        /// <summary>
        /// カスタム設定行の展開・格納アニメーション
        /// </summary>
        /// <param name="isOpen"></param>
        void StartCustomRowAnimation(bool isOpen)
        {
            m_openAnimation.To = 80;
            rowCustom.BeginAnimation(RowDefinition.HeightProperty, isOpen ? m_openAnimation : m_closeAnimation);
        }

        /// <summary>
        /// コンボボックスの値が変更された時にアニメーション起動
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboRecoveryType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes before the Loaded event are ignored here. LoadSetting opens the
            // correct row itself.
            if (!m_isLoaded)
            {
                return;
            }
            // Opens the row for the new type, then tells the parent that the setting changed.
            StartAnimationsByRecoveryType();

            // 設定更新イベントがあるか？
            if (this.SettingChanged != null)
            {
                // 親オブジェクトへ設定変更を通知する。
                this.SettingChanged();
            }
        }

        /// <summary>
        /// 回復情報に応じて、アニメーションの開始停止を行う
        /// </summary>
        private void StartAnimationsByRecoveryType()
        {
            // At most one row opens on each call and the other two close. Indexes 0 and 1 close
            // all three, and an index outside 0 to 4 starts no animation.
            switch (comboRecoveryType.SelectedIndex)
            {
                case 0: // 無効
                    {
                        StartProcessRowAnimation(false);
                        StartServiceRowAnimation(false);
                        StartCustomRowAnimation(false);
                        break;
                    }
                case 1: // 再起動
                    {
                        StartProcessRowAnimation(false);
                        StartServiceRowAnimation(false);
                        StartCustomRowAnimation(false);
                        break;
                    }
                case 2: // プロセス
                    {
                        StartProcessRowAnimation(true);
                        StartServiceRowAnimation(false);
                        StartCustomRowAnimation(false);
                        break;
                    }
                case 3: // サービス
                    {
                        StartProcessRowAnimation(false);
                        StartServiceRowAnimation(true);
                        StartCustomRowAnimation(false);
                        break;
                    }
                case 4: // カスタム
                    {
                        StartProcessRowAnimation(false);
                        StartServiceRowAnimation(false);
                        StartCustomRowAnimation(true);
                        break;
                    }
            }
        }

        /// <summary>
        /// コンテンツ(画面)読み込みイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // From here on, recovery type changes animate the rows and raise SettingChanged.
            m_isLoaded = true;
        }

        /// <summary>
        /// 実行ファイルのオープンダイアログを開き、選択されたファイルの名前をセットする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonFile_Click(object sender, RoutedEventArgs e)
        {
            // The Windows Forms dialog is disposed in finally, so it is released whether the user
            // picks a file, cancels, or an exception occurs.
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            try
            {
                openFileDialog.Title = "プロセスの選択";
                // Browsing starts at the current user's desktop. The filter offers .exe files
                // first and all files second.
                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                openFileDialog.FileName = "";
                openFileDialog.Filter = "実行 ファイル|*.exe|すべてのファイル|*.*";
                openFileDialog.RestoreDirectory = true; //	ダイアログを閉じた後にカレントディレクトリを復元

                //ダイアログを表示する
                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Only the file name is kept, so C:\Tools\app.exe becomes app.exe, as
                    // HasFailedInput checks it as a bare file name. A cancel leaves the current value.
                    this.textProcess.Text = System.IO.Path.GetFileName(openFileDialog.FileName);
                }
            }
            catch (Exception x)
            {
                // Errors are written to the log instead of being shown, and the process text box
                // keeps its earlier value.
                App.g_log.Write(1, string.Format("Recovery : Error : {0}", x.ToString()), "Recovery::buttonFile_Click");
            }
            finally
            {
                openFileDialog.Dispose();
            }
        }

    }
}
