/*
 * Gives each test its own uniquely named folder under the system temp path, writes text files into
 * it, and deletes the folder with all its contents on Dispose.
 */
using System;
using System.IO;

namespace ZennoTo.MonitoringManager.Tests
{
    /// <summary>
    /// A fresh folder under the temp path for one test, deleted afterwards.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        public string Path { get; private set; }

        public TempFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mmtest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Write(string name, string text)
        {
            string file = System.IO.Path.Combine(Path, name);
            File.WriteAllText(file, text);
            return file;
        }

        public void Dispose()
        {
            // Errors on delete are swallowed so cleanup never fails a test.
            try { Directory.Delete(Path, true); } catch { }
        }
    }
}
