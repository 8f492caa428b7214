/*
 * Appends timestamped lines to a log file, either one file per local day or a numbered set of
 * files rotated by size. A named mutex serializes writers that share the same mutex name.
 * ReadConfig can be called first to replace the defaults held in the fields with values from an
 * XML file. Each Write then filters by level, picks the target path, rotates the files when
 * rotation is on, and appends under the mutex. RotateFile shifts the numbered files so that
 * _0001.log is always the one being appended to. Write and RotateFile swallow every failure.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Xml;

namespace ElneBex
{
    #region Log
    public class Log
    {
        /// <summary>
        /// A named mutex, so every Log built with the same name in any process on the machine
        /// shares one lock.
        /// </summary>
        private Mutex m_mutex;
        /// <summary>
        /// The default log folder is the folder of the executing assembly, used until ReadConfig
        /// supplies a directory.
        /// </summary>
        private string m_directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        private string m_fileBasedName = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// The highest level that is written; with the default 1, only level-1 (FATAL) and level-0
        /// messages reach the file.
        /// </summary>
        private int m_level = 1;
        private bool m_rotation = true;
        /// <summary>
        /// The number of rotated files kept; ReadConfig caps it at 9999 because the file names use
        /// four digits.
        /// </summary>
        private int m_maxNumberOfFiles = 30;
        /// <summary>
        /// 10485760 bytes is 10 × 1024 × 1024, i.e. 10 MiB; once _0001.log reaches this size, the
        /// next write rotates first.
        /// </summary>
        private long m_maxFileSize = 10485760L;
        private Encoding m_encoding = Encoding.UTF8;

        public Log(string mutexName)
        {
            // Passing initiallyOwned false means the constructor does not take the lock; Write
            // acquires and releases it once per line.
            m_mutex = new Mutex(false, mutexName);
        }

        // Directory
        //     N/A
        // FileBasedName
        //     N/A
        // Level
        //     DEBUG   5
        //     INFO    4
        //     WARN    3
        //     ERROR   2
        //     FATAL   1
        //     NONE    0
        // Rotation
        //     false   Append to <FileBasedName>_yyyyMMdd.log
        //     true    Append to <FileBasedName>_0001.log to <FileBasedName>_9999.log
        // MaxNumberOfFiles
        //     Max 9999
        // MaxFileSize
        //     Max 9223372036854775807 Byte
        // Encoding
        //     ANSI        : Default
        //     UTF-8, UTF8 : UTF-8
        //     UTF-7, UTF7 : UTF-7
        //     UTF-16, UTF16                         : Unicode, Little Endian
        //     UTF-16 BE, UTF16 BE, UTF-16 big endian, UTF16 big endian : Unicode, Big Endian
        //     UTF-32, UTF32                         : UTF-32
        public bool ReadConfig(string config)
        {
            // Returns false only when the file cannot be loaded or has no root element. Each
            // setting is applied on its own, and a setting that is missing, appears more than
            // once, or fails to parse keeps its current value.
            try
            {
                XmlDocument xd = new XmlDocument();
                // With no resolver, the loader does not fetch external DTDs or entities referenced
                // by the file.
                xd.XmlResolver = null;
                xd.Load(config);
                XmlNodeList xnl;
                // The pattern matches a directory element at any depth under any log element;
                // exactly one match is required.
                xnl = xd.DocumentElement.SelectNodes(@"//log//directory");
                if (xnl.Count == 1)
                {
                    string directory = xnl[0].InnerText;
                    try
                    {
                        char[] invalids = Path.GetInvalidPathChars();
                        foreach (char ch in invalids)
                        {
                            // Invalid path characters become '_' rather than the value being
                            // rejected; if creating the folder then fails, m_directory is left
                            // unchanged.
                            directory = directory.Replace(ch, '_');
                        }
                        if (!Directory.Exists(directory))
                        {
                            Directory.CreateDirectory(directory);
                        }
                        m_directory = directory;
                    }
                    catch
                    {
                        // do nothing
                    }
                }
                xnl = xd.DocumentElement.SelectNodes(@"//log//fileBasedName");
                if (xnl.Count == 1)
                {
                    string fileBasedName = xnl[0].InnerText;
                    try
                    {
                        char[] invalids = Path.GetInvalidFileNameChars();
                        foreach (char ch in invalids)
                        {
                            // Characters invalid in file names, including path separators, become
                            // '_', so the value stays a single file name inside m_directory.
                            fileBasedName = fileBasedName.Replace(ch, '_');
                        }
                        m_fileBasedName = fileBasedName;
                    }
                    catch
                    {
                        // do nothing
                    }
                }
                xnl = xd.DocumentElement.SelectNodes(@"//log//level");
                if (xnl.Count == 1)
                {
                    string level = xnl[0].InnerText;
                    try
                    {
                        // NumberStyles.None accepts digits only, with no sign, spaces or
                        // separators, so " 3" or "-1" fail and the level stays as it was.
                        m_level = Int32.Parse(level, System.Globalization.NumberStyles.None);
                    }
                    catch
                    {
                        // do nothing
                    }
                }
                xnl = xd.DocumentElement.SelectNodes(@"//log//rotation");
                if (xnl.Count == 1)
                {
                    string rotation = xnl[0].InnerText;
                    try
                    {
                        // Boolean.Parse accepts "true" or "false" in any letter case; anything
                        // else leaves rotation as it was.
                        m_rotation = Boolean.Parse(rotation);
                    }
                    catch
                    {
                        // do nothing
                    }
                }
                xnl = xd.DocumentElement.SelectNodes(@"//log//maxNumberOfFiles");
                if (xnl.Count == 1)
                {
                    string maxNumberOfFiles = xnl[0].InnerText;
                    try
                    {
                        int i = Int32.Parse(maxNumberOfFiles, System.Globalization.NumberStyles.None);
                        // Values of 10000 or more are capped at 9999, the largest the four-digit
                        // names allow; 0 is accepted and leaves RotateFile's loop with nothing to
                        // do.
                        if (i >= 10000)
                        {
                            i = 9999;
                        }
                        m_maxNumberOfFiles = i;
                    }
                    catch
                    {
                        // do nothing
                    }
                }
                xnl = xd.DocumentElement.SelectNodes(@"//log//maxFileSize");
                if (xnl.Count == 1)
                {
                    string maxFileSize = xnl[0].InnerText;
                    try
                    {
                        // Same digits-only rule; a value beyond Int64.MaxValue overflows, throws,
                        // and is ignored.
                        m_maxFileSize = Int64.Parse(maxFileSize, System.Globalization.NumberStyles.None);
                    }
                    catch
                    {
                        // do nothing
                    }
                }
                xnl = xd.DocumentElement.SelectNodes(@"//log//encoding");
                if (xnl.Count == 1)
                {
                    string encoding = xnl[0].InnerText;
                    try
                    {
                        // Matching is exact and case-sensitive, so an unlisted spelling such as
                        // "utf-8" keeps the current encoding.
                        switch (encoding)
                        {
                            case @"ANSI" :
                                // On .NET Framework, Encoding.Default is the system ANSI code
                                // page.
                                m_encoding = Encoding.Default;
                                break;
                            case @"UTF-8" :
                            case @"UTF8" :
                                m_encoding = Encoding.UTF8;
                                break;
                            case @"UTF-7" :
                            case @"UTF7" :
                                m_encoding = Encoding.UTF7;
                                break;
                            case @"UTF-16" :
                            case @"UTF16" :
                                m_encoding = Encoding.Unicode;
                                break;
                            case @"UTF-16 BE" :
                            case @"UTF16 BE" :
                            case @"UTF-16 big endian" :
                            case @"UTF16 big endian" :
                                m_encoding = Encoding.BigEndianUnicode;
                                break;
                            case @"UTF-32" :
                            case @"UTF32" :
                                m_encoding = Encoding.UTF32;
                                break;
                        }
                    }
                    catch
                    {
                        // do nothing
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void RotateFile(string fileBasedName)
        {
            // Only the size of _0001.log decides rotation. If that file does not exist yet,
            // reading Length throws, the catch leaves all files as they are, and the first write
            // simply creates it.
            try
            {
                string src = fileBasedName + @"_0001.log";
                FileInfo fi = new FileInfo(src);
                if (fi.Length >= m_maxFileSize)
                {
                    // Walks from the highest number down so each file moves into a slot that is
                    // already empty. With a limit of 3, _0003 is deleted, _0002 becomes _0003, and
                    // _0001 becomes _0002, leaving _0001 free; missing numbers are skipped by the
                    // Exists check.
                    for (int i = m_maxNumberOfFiles; i >= 1; i--)
                    {
                        src = string.Format(@"{0}_{1:D4}.log", fileBasedName, i);
                        if (File.Exists(src))
                        {
                            if (i == m_maxNumberOfFiles)
                            {
                                // The last slot is deleted rather than moved, which keeps the set
                                // at m_maxNumberOfFiles files; with a limit of 1, _0001 itself is
                                // deleted.
                                File.Delete(src);
                            }
                            else
                            {
                                string dest = string.Format(@"{0}_{1:D4}.log", fileBasedName, i + 1);
                                File.Move(src, dest);
                            }
                        }
                    }
                }
            }
            catch
            {
                // do nothing
            }
        }

        public void Write(int level, string message)
        {
            try
            {
                // A message is written only when its level is at or below the configured level:
                // with m_level 3, levels 1 to 3 are written and levels 4 and 5 are dropped.
                if (m_level >= level)
                {
                    if (!Directory.Exists(m_directory))
                    {
                        Directory.CreateDirectory(m_directory);
                    }
                    string fileBasedName = Path.Combine(m_directory, m_fileBasedName);
                    // Rotation and the append run together under the mutex, so another writer
                    // sharing the mutex name cannot rename _0001.log between them.
                    m_mutex.WaitOne();
                    // The mutex is released even when the file can't be opened or written.
                    try
                    {
                        string path;
                        if (m_rotation)
                        {
                            RotateFile(fileBasedName);
                            path = fileBasedName + @"_0001.log";
                        }
                        else
                        {
                            // Without rotation, lines go to one file per local calendar day, named
                            // with yyyyMMdd, and that file is never limited by size.
                            path = string.Format(@"{0}_{1}.log", fileBasedName, DateTime.Now.ToString(@"yyyyMMdd"));
                        }
                        // The file is opened in append mode and closed after each line, so no
                        // handle is held between writes.
                        using (StreamWriter sw = new StreamWriter(path, true, m_encoding))
                        {
                            // Each line is the local timestamp to the millisecond, four spaces,
                            // then the message.
                            sw.WriteLine(string.Format(@"{0}    {1}", DateTime.Now.ToString(@"yyyy/MM/dd HH:mm:ss.fff"), message));
                        }
                    }
                    finally
                    {
                        m_mutex.ReleaseMutex();
                    }
                }
            }
            catch
            {
                // do nothing
            }
        }

        /// <summary>
        /// Same flow as the two-argument Write, except that the method name is appended in
        /// parentheses after the message.
        /// </summary>
        public void Write(int level, string message, string method)
        {
            try
            {
                if (m_level >= level)
                {
                    if (!Directory.Exists(m_directory))
                    {
                        Directory.CreateDirectory(m_directory);
                    }
                    string fileBasedName = Path.Combine(m_directory, m_fileBasedName);
                    m_mutex.WaitOne();
                    try
                    {
                        string path;
                        if (m_rotation)
                        {
                            RotateFile(fileBasedName);
                            path = fileBasedName + @"_0001.log";
                        }
                        else
                        {
                            path = string.Format(@"{0}_{1}.log", fileBasedName, DateTime.Now.ToString(@"yyyyMMdd"));
                        }
                        using (StreamWriter sw = new StreamWriter(path, true, m_encoding))
                        {
                            sw.WriteLine(string.Format(@"{0}    {1} ({2})", DateTime.Now.ToString(@"yyyy/MM/dd HH:mm:ss.fff"), message, method));
                        }
                    }
                    finally
                    {
                        m_mutex.ReleaseMutex();
                    }
                }
            }
            catch
            {
                // do nothing
            }
        }

        private string GetModuleVersion()
        {
            string path = Assembly.GetExecutingAssembly().Location;
            // Reports the full path of the executing assembly's file together with the file
            // version from its version resource.
            return string.Format(@"{0} : Version {1}", path, System.Diagnostics.FileVersionInfo.GetVersionInfo(path).FileVersion);
        }

        public void WriteVersion()
        {
            // Written at level 1, so the version line appears unless the configured level is 0.
            Write(1, GetModuleVersion());
        }
    }
    #endregion
}
