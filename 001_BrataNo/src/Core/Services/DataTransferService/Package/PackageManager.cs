/*
 * Extracts a zip update package into a working folder and asks the Windows service to copy it into
 * the installation folder, reporting through events. ExtractPackage has to succeed before
 * InstallPackage, which only checks that the working folder exists. AlertUnpackingProgressChanged
 * turns extraction progress into percentages. Every failure in InstallPackage, and a missing
 * package file in ExtractPackage, raises PackageApplyProgressErrorChanged. The class also carries
 * registry helpers for version values and a cleanup of .tmp files in the installation folder.
 */
using Microsoft.Win32;
using BrataNo.Core.Common.RegistryAccess;
using BrataNo.Core.Configuration.Product;
using BrataNo.Core.Logger;
using BrataNo.Core.WinService;
using Ionic.Zip;
using System;
using System.IO;

namespace BrataNo.Core.Services.DataTransferService.Package
{
    public class PackageManager
    {
        private string m_package;
        private string m_installationFolder;
        private string m_packageFolder;
        private ILogger m_logger;

        #region Events

        /// <summary>
        /// Occurs when the progress of extracting an update package has been changed.
        /// </summary>
        public event EventHandler<int> PackageApplyProgressChanged;
        /// <summary>
        /// Occurs when an update has finished.
        /// </summary>
        public event EventHandler PackageApplyCompleted;
        /// <summary>
        /// Occurs when the progress of extracting an update package cannot be changed.
        /// </summary>
        public event EventHandler PackageApplyProgressErrorChanged;

        #endregion

        #region Constructors


        /// <summary>
        /// outputFolder becomes the extraction folder, and ExtractPackage deletes whatever it
        /// already contains, so it must not point at anything worth keeping.
        /// </summary>
        public PackageManager(string package, string outputFolder, string installationFolder,
            ILogger logger)
        {
            m_package = package;
            m_packageFolder = outputFolder;
            m_installationFolder = installationFolder;
            m_logger = logger;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Extracts an update package to a temporary folder.
        /// </summary>
        public bool ExtractPackage()
        {
            try
            {
                m_logger.LogInformation(this, "Attempting to extract update package to temporary folder.");
                // This is the only failure path in ExtractPackage that raises the error event; the
                // others just log and return false.
                if (!File.Exists(m_package))
                {
                    m_logger.LogError(this, "Update package not found : " + m_package);
                    AlertUpdateUnpackingProgressErrorChanged();
                    return false;
                }

                if (!Directory.Exists(m_packageFolder))
                {
                    m_logger.LogInformation(this, "Extraction folder doesn't exist.");
                    // Only IOException is caught here; other failures, such as missing
                    // permissions, reach the outer catch, which also returns false.
                    try
                    {
                        Directory.CreateDirectory(m_packageFolder);
                    }
                    catch (IOException ex)
                    {
                        m_logger.LogException(this, ex);
                        return false;
                    }
                }
                else
                {
                    try
                    {
                        // Emptying the folder keeps files from an earlier package out of the set
                        // handed to the service.
                        DirectoryInfo downDir = new DirectoryInfo(m_packageFolder);

                        foreach (FileInfo file in downDir.GetFiles())
                        {
                            file.Delete();
                        }
                        foreach (DirectoryInfo subDirectory in downDir.GetDirectories())
                        {
                            subDirectory.Delete(true);
                        }
                    }
                    catch (Exception ex)
                    {
                        m_logger.LogException(this, ex);
                        return false;
                    }
                }

                m_logger.LogInformation(this, "Extracting from update package started.");
                using (ZipFile zip = ZipFile.Read(m_package))
                {
                    // OnExtractProgress receives the progress notifications that ExtractAll
                    // produces and converts them into percentages.
                    zip.ExtractProgress += new EventHandler<ExtractProgressEventArgs>(OnExtractProgress);
                    zip.ExtractAll(m_packageFolder);
                }
                
                m_logger.LogInformation(this, "Update package extracted to folder : " + m_packageFolder);
            }
            catch (Exception ex)
            {
                m_logger.LogException(this, ex);
                return false;
            }
            return true;
        }

        public int InstallPackage()
        {
            // Both precondition failures raise the error event and return INVALID_STATUS (-101)
            // without contacting the service.
            if (string.IsNullOrEmpty(m_installationFolder))
            {
                m_logger.LogError(this, "Unable to extract installation folder");
                AlertUpdateUnpackingProgressErrorChanged();
                return StatusCommons.INVALID_STATUS;
            }

            if (!Directory.Exists(m_packageFolder))
            {
                m_logger.LogError(this, "Update folder doesn't exit");
                AlertUpdateUnpackingProgressErrorChanged();
                return StatusCommons.INVALID_STATUS;
            }

            try
            {
                m_logger.LogInformation(this, "Sending InstallPackage message to JallaTia service.");
                int result = -1;
                using (Core.WinService.AAWinService client = new Core.WinService.AAWinService())
                {
                    result = client.InstallFilePackage(m_packageFolder, m_installationFolder);
                }
                
                // Every result other than FATAL_STATUS, including INVALID_STATUS or unknown codes
                // from the service, is reported as 100 percent progress.
                if (result == StatusCommons.FATAL_STATUS)
                {
                    AlertUpdateUnpackingProgressErrorChanged();
                }
                else
                {
                    AlertUnpackingProgressChanged(100, 100);
                }
                return result;
            }
            catch (Exception ex)
            {
                // A failure to reach the service is reported as FATAL_STATUS, the same code the
                // service itself can return.
                m_logger.LogException(this, "Cannot communicate to JallaTia admin service.", ex);
                AlertUpdateUnpackingProgressErrorChanged();
                return StatusCommons.FATAL_STATUS;
            }
        }


        /// <summary>
        /// Deletes only files directly in the installation folder whose names end in ".tmp"; the
        /// match is case-sensitive, so ".TMP" files are kept. A file that cannot be deleted is
        /// logged and skipped, while a missing folder makes GetFiles throw out of this method.
        /// </summary>
        public void RemoveTemporaryFiles()
        {
            m_logger.LogInformation(this, "Removing temporary upgrade files");
            DirectoryInfo directory = new DirectoryInfo(m_installationFolder);
            FileInfo[] files = directory.GetFiles();
            for (int i = 0; i < files.Length; i++)
            {
                if (files[i].Name.EndsWith(".tmp"))
                {
                    try
                    {
                        files[i].Delete();
                    }
                    catch (Exception ex)
                    {
                        m_logger.LogException(this, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the registry value as text, or null when the key or the value is absent or the
        /// read throws.
        /// </summary>
        private string GetInstitutionId()
        {
            try
            {
                using (RegistryKey softwareKey = Registry.LocalMachine.OpenSubKey("Software\\Elmerix"))
                {
                    if (softwareKey != null)
                    {
                        object institutionId = softwareKey.GetValue("InstitutionId");

                        if (institutionId != null)
                        {
                            return institutionId.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.LogException(this, ex);
                return null;
            }
            return null;
        }

        /// <summary>
        /// Writes the version under two HKLM keys and needs write access there. If either key is
        /// absent, OpenSubKey returns null and SetValue throws, which, like any other failure,
        /// yields false. A failure on the second key leaves the first write in place.
        /// </summary>
        public bool UpdateVersion(string version)
        {
            try
            {
                using (RegistryKey s2registry = Registry.LocalMachine.OpenSubKey("Software\\Elmerix", true))
                {
                    s2registry.SetValue("Version", version);
                }

                using (RegistryKey s2uninstallRegistry = Registry.LocalMachine.OpenSubKey(
                    "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{16BC8577-44BE-4FD3-B2E4-AE0D855C970C}", true))
                {
                    s2uninstallRegistry.SetValue("DisplayVersion", version);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
        #region Protected Methods

        /// <summary>
        /// Opens the file with FileShare.None, which fails with IOException while any other handle
        /// is open. A missing file counts as unlocked, and exceptions other than IOException reach
        /// the caller.
        /// </summary>
        protected virtual bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            if (file.Exists)
            {
                try
                {
                    stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None);
                }
                catch (IOException)
                {
                    //the file is unavailable because it is:
                    //still being written to
                    //or being processed by another thread
                    //or does not exist (has already been processed)
                    return true;
                }
                finally
                {
                    if (stream != null)
                        stream.Close();
                }
            }
            return false;
        }

        #endregion

        #region Events
        private void OnExtractProgress(object sender, ExtractProgressEventArgs e)
        {
            // Keeps a zero total from reaching the division in AlertUnpackingProgressChanged.
            if (e.EntriesTotal == 0)
                return;

            AlertUnpackingProgressChanged(e.EntriesExtracted, e.EntriesTotal);
        }

        /// <summary>
        /// Multiplies before dividing so integer math keeps precision: 3 of 8 entries gives 300 / 8
        /// = 37. The percentage is computed only when there is a subscriber.
        /// </summary>
        public void AlertUnpackingProgressChanged(int entriesDone, int entriesTotal)
        {
            EventHandler<int> handler = this.PackageApplyProgressChanged;
            if (handler != null)
            {
                int progressPercentage = entriesDone * 100 / entriesTotal;
                handler(this, progressPercentage);
            }
        }

        public void AlertUpdateCompleted()
        {
            EventHandler handler = this.PackageApplyCompleted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void AlertUpdateUnpackingProgressErrorChanged()
        {
            EventHandler handler = this.PackageApplyProgressErrorChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
