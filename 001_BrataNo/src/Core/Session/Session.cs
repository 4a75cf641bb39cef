/*
 * Holds the objects that one run of the application shares: the logger, the configuration builder,
 * the language data and the command-line arguments, all fixed at construction. It also holds an
 * upgrade response and device information, which other code may set later.
 */
using BrataNo.Core.Common.Wrapper.DataRequest;
using BrataNo.Core.Configuration;
using BrataNo.Core.Configuration.Language;
using BrataNo.Core.Logger;
using System;

namespace BrataNo.Core.Session
{
    public class Session : IDisposable
    {
        public Session(ILogger logger, ConfigurationBuilder configurationBuilder, LanguageData language, string[] programArguments)
        {
            Logger = logger;
            ConfigurationBuilder = configurationBuilder;
            Language = language;
            ProgramArguments = programArguments;
        }

        public ILogger Logger { get; private set; }

        public ConfigurationBuilder ConfigurationBuilder { get; private set; }

        public LanguageData Language { get; private set; }

        public string[] ProgramArguments { get; private set; }

        public bool AppStartedManually
        {

            get
            {
                // True only when at least one argument exists and the first one is non-null, so {
                // "x" } gives true and an empty array gives false. ProgramArguments must not be
                // null.
                if (ProgramArguments.Length > 0 && ProgramArguments[0] != null)
                {
                    return true;
                }
                return false;
            }
        }

        public JsonUpgradeResponse UpgradeResponse { get; set; }

        public JsonDeviceInfo DeviceInfo { get; set; }

        public void Dispose()
        {
        }
    }
}
