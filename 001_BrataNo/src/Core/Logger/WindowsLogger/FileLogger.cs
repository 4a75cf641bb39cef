/*
 * Appends tab-separated log lines to a single file path and creates the parent folder at
 * construction. Every entry is written regardless of level, because ChangeLogLevel is not
 * overridden.
 */
using BrataNo.Core.CommonTypes.Logger;
using System;
using System.IO;

namespace BrataNo.Core.Logger.WindowsLogger
{
    public class FileLogger : BaseLogger
    {
        private string m_filePath;
        /// <summary>
        /// The lock belongs to this instance, so it orders writes made through this FileLogger
        /// only, not writes from other loggers using the same path.
        /// </summary>
        private readonly object m_writeLock = new object();
        
        public FileLogger(string filePath)
            : base()
        {
            m_filePath = filePath;
            // Runs during construction, so a parent folder that cannot be created makes the
            // constructor throw.
            InitialiseLogger();
        }

        private void InitialiseLogger()
        {
            try
            {
                if (!System.IO.Directory.Exists(System.IO.Directory.GetParent(m_filePath).FullName))
                {
                    System.IO.Directory.CreateDirectory(System.IO.Directory.GetParent(m_filePath).FullName);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected override void LogInner(object sender, string message, LogLevelType type)
        {
            // Reopens the file for each entry, one thread at a time.
            lock (m_writeLock)
            using (StreamWriter sw = new StreamWriter(m_filePath, true))
            {
                // The fields are local time, the sender's full type name, the level name and the
                // message. The sender must not be null, because GetType is called on it.
                sw.WriteLine(DateTime.Now.ToString() + "\t" + sender.GetType().ToString() + "\t" + type.ToString() + "\t" + message);
            }
        }
    }
}
