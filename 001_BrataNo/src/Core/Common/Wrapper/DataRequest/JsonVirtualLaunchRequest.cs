/*
 * Data contracts for an incoming "client-action-request" that asks the client to launch an
 * application. JsonVirtualLaunchRequest carries a JsonVirtualLaunchRequestBody, whose
 * "request-data" parameters give base and launch URLs, application and license GUIDs, the launch
 * agent and command, launch data, dependencies and an upgrade block. The upgrade block names a new
 * license GUID and an upgrade type that JsonVirtualLaunchUpgradeType spells as "forced" or
 * "optional".
 */
using System;
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
    /// <summary>
    /// UpgradeType is a plain string rather than an enum, so values read from JSON must match these
    /// exact spellings; ordinary string equality is case-sensitive.
    /// </summary>
    public class JsonVirtualLaunchUpgradeType
    {
        public static String ForcedUpgrade
        {
            get
            {
                return "forced";
            }
        }

        public static String OptionalUpgrade
        {
            get
            {
                return "optional";
            }
        }
    }

    [DataContract()]
    public class JsonVirtualLaunchUpgrade
    {
        [DataMember(Name = "new-license-guid")]
        public String NewLicenseGuid
        {
            get;
            set;
        }
        [DataMember(Name = "upgrade-type")]
        public String UpgradeType
        {
            get;
            set;
        }
    }

    [DataContract()]
    public class JsonVirtualLaunchParameters
    {
        [DataMember(Name = "base-url")]
        public String BaseUrl
        {
            get;
            set;
        }
        [DataMember(Name = "launch-url")]
        public String LaunchUrl
        {
            get;
            set;
        }
        [DataMember(Name = "application-guid")]
        public String ApplicationGuid
        {
            get;
            set;
        }
        [DataMember(Name = "license-guid")]
        public String LicenseGuid
        {
            get;
            set;
        }
        [DataMember(Name = "launch-agent")]
        public String LaunchAgent
        {
            get;
            set;
        }
        [DataMember(Name = "launch-command")]
        public String LaunchCommand
        {
            get;
            set;
        }
        [DataMember(Name = "launch-data")]
        public JsonLaunchData LaunchData
        {
            get;
            set;
        }
        [DataMember(Name = "upgrade")]
        public JsonVirtualLaunchUpgrade Upgrade
        {
            get;
            set;
        }
        /// <summary>
        /// Arrives as a JSON array; the property stays null when the key is absent, because
        /// deserialization sets only the members it finds.
        /// </summary>
        [DataMember(Name = "dependencies")]
        public JsonLaunchDependency[] Dependencies
        {
            get;
            set;
        }
    }

    [DataContract()]
    public class JsonVirtualLaunchRequestBody : JsonRequestBody
    {
        [DataMember(Name = "request-data")]
        public JsonVirtualLaunchParameters Parameters
        {
            get;
            set;
        }
    }

    [DataContract()]
    public class JsonVirtualLaunchRequest : JsonIncomingRequest
    {
        [DataMember(Name = "client-action-request")]
        public JsonVirtualLaunchRequestBody RequestBody
        {
            get;
            set;
        }
    }
}
