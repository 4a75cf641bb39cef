extern alias client;

using System;
using System.Text;
using System.Threading.Tasks;
using client::BrataNo.Core.Common.Crypto;
using client::BrataNo.Core.Configuration;
using client::BrataNo.Core.Configuration.Factory;
using client::BrataNo.Core.Logger;
using client::BrataNo.Core.Logger.WindowsLogger;
using client::BrataNo.Core.Services.Factory;
using Xunit;

namespace BrataNo.Tests
{
    /// <summary>
    /// The client's logger, configuration and services, made as Program.Main makes them, with the
    /// configuration pointed at the hub stand-in.
    /// </summary>
    public static class ClientServices
    {
        public static readonly ILogger Logger = LoggerFactory.Create();
        public static readonly ConfigurationBuilder Configuration = CreateConfiguration();

        private static ConfigurationBuilder CreateConfiguration()
        {
            string message;
            var configuration = ConfigurationFactory.CreateConfiguration(Logger, out message);
            configuration.ApplicationConfiguration.GeneralConfiguration.VersioningLocation = HubStandIn.Address + "/";
            return configuration;
        }

        public static T Create<T>(IFactory<T> factory)
        {
            return factory.Create();
        }

        /// <summary>
        /// A request as the hub hands it to the client: Base64(AES(json)) with the request key.
        /// </summary>
        public static string Encrypt(string json)
        {
            return Convert.ToBase64String(AesCrypto.AesEncrypt(Encoding.UTF8.GetBytes(json), Encoding.UTF8.GetBytes("AES_KEY_PLACEHOLDER")));
        }

        public static string Request(string action, string applicationType, string requestData, string messageFormat = "json")
        {
            return "{\"client-action-request\":{\"message-format\":\"" + messageFormat + "\",\"action\":\"" + action + "\",\"application-type\":\"" + applicationType
                + "\",\"institution-id\":\"inst-1\",\"request-data\":" + requestData + "}}";
        }

        /// <summary>
        /// Waits for the first value that an event hands to complete, or fails after 20 seconds.
        /// </summary>
        public static T Await<T>(TaskCompletionSource<T> completion)
        {
            Assert.True(completion.Task.Wait(TimeSpan.FromSeconds(20)), "the expected event was not raised");
            return completion.Task.Result;
        }
    }
}
