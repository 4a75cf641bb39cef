/*
 * Builds the outgoing version-check request. Creating a JsonVersionRequest cascades through the
 * constructors: it makes a JsonVersionRequestData whose Action is preset to "get-version-info" and
 * whose parameters already hold an empty JsonCurrentVersionInfo. Callers then only fill
 * InstitutionId and the version details before serialization under the hyphenated DataMember keys.
 */
using System;
using System.Runtime.Serialization;

namespace BrataNo.Core.Common.Wrapper.DataRequest
{
    /// <summary>
    /// Read-only action name; the JsonVersionRequestData constructor copies it into Action, so
    /// every new request starts with this value.
    /// </summary>
    public class JsonVersionRequestConstants
    {
        public static String GetVersionInfo
        {
            get
            {
                return "get-version-info";
            }
        }
    }

    [DataContract()]
    public class JsonVersionRequest : JsonOutgoingRequest
    {
        public JsonVersionRequest()
        {
            VersionRequestData = new JsonVersionRequestData();
        }

        [DataMember(Name = "version-request")]
        public JsonVersionRequestData VersionRequestData
        {
            get;
            set;
        }
    }

    [DataContract()]
    public class JsonVersionRequestData
    {
        public JsonVersionRequestData()
        {
            Action = JsonVersionRequestConstants.GetVersionInfo;
            Parameters = new JsonVersionRequestParameters();
        }

        [DataMember(Name = "action")]
        public String Action
        {
            get;
            set;
        }

        [DataMember(Name = "request-data")]
        public JsonVersionRequestParameters Parameters
        {
            get;
            set;
        }
    }

    [DataContract()]
    public class JsonVersionRequestParameters
    {
        /// <summary>
        /// Pre-creating CurrentVersionInfo keeps "current-version-info" from serializing as null
        /// when a caller sets only InstitutionId.
        /// </summary>
        public JsonVersionRequestParameters()
        {
            CurrentVersionInfo = new JsonCurrentVersionInfo();
        }

        [DataMember(Name = "institution-id")]
        public String InstitutionId
        {
            get;
            set;
        }
        [DataMember(Name = "current-version-info")]
        public JsonCurrentVersionInfo CurrentVersionInfo
        {
            get;
            set;
        }
    }
}
