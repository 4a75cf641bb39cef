/*
 * Appends tab-separated lines to one file: local time, the sender's full type name, the level and
 * the message. The constructor creates the file's folder if it is missing, so the first write does
 * not fail on a missing directory.
 */
namespace BrataNo.Core.Logger.WindowsLogger
{
    using BrataNo.Core.CommonTypes.Logger;
    using System;
    using System.IO;

    public class FileLogger : BaseLogger
    {
        private string m_filePath;
        /// <summary>
        /// The lock belongs to this instance, so it orders writes through this logger only; another
        /// FileLogger on the same path takes a different lock.
        /// </summary>
        private readonly object m_writeLock = new object();

        public FileLogger(string filePath)
        {
            this.m_filePath = filePath;
            this.InitialiseLogger();
        }

        private void InitialiseLogger()
        {
            try
            {
                string watchFolder = Directory.GetParent(m_filePath).FullName;
                if (!Directory.Exists(watchFolder))
                {
                    Directory.CreateDirectory(watchFolder);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Opens the file per call, one caller at a time.
        /// </summary>
        protected override void LogInner(object sender, String message, LogLevelType type)
        {
            lock (m_writeLock)
            using (StreamWriter sr = new StreamWriter(m_filePath, true))
            {
                sr.WriteLine(DateTime.Now.ToString() + "\t" + sender.GetType().ToString() + "\t" + type.ToString() + "\t" + message);
            }
        }
    }

}
