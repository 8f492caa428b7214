/*
 * Brings already running instances of this executable to the front, restoring each main window
 * through USER32 ShowWindow and SetForegroundWindow.
 */
using System;
using System.Runtime.InteropServices;

namespace ZennoTo.MonitoringManager.Works
{
    public class ProcessController
    {
        /// <summary>
        /// Win32 show command that activates a window and restores it from minimized or maximized.
        /// </summary>
        private const int SW_NORMAL = 1;

        [DllImport("USER32.DLL", CharSet = CharSet.Auto)]
        private static extern int ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("USER32.DLL", CharSet = CharSet.Auto)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// 重複起動した場合、起動中の既存プロセスを表示
        /// </summary>
        public static void TryShowPreviewProcess()
        {
            try
            {
                System.Diagnostics.Process current = System.Diagnostics.Process.GetCurrentProcess();
                //同一名のプロセス一覧を取得
                System.Diagnostics.Process[] processies = System.Diagnostics.Process.GetProcessesByName(current.ProcessName);
                int currentProcessId = current.Id;
                foreach (System.Diagnostics.Process p in processies)
                {
                    if (p.Id != currentProcessId)
                    {
                        // A process without a main window has a zero handle here.
                        ShowWindow(p.MainWindowHandle, SW_NORMAL);
                        SetForegroundWindow(p.MainWindowHandle);
                    }
                }
            }
            catch
            { }
        }
    }
}
