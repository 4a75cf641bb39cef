/*
 * Describes, as data contracts, the nested shape of a subscription feed: one Subscriptions object
 * holds a list of TenantCollection entries, and each of those holds a list of
 * RemoteResourceCollection entries. The classes only carry values; every scalar member, including
 * flags, dimensions and timestamps, is kept as a string, so callers must parse them. Each ToString
 * joins its fields into one comma-separated line, and an outer ToString nests the inner one by
 * printing just the first child, so a whole subscription prints as one line with at most one
 * tenant and one resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using BrataNo.Core.Wvd.Resources;

namespace BrataNo.Core.Wvd.Resources
{
    // Define schema for Subscriptions data (responses from Hub API)
    [DataContract]
    public class RemoteResourceCollection
    {
        /// <summary>
        /// The "$type" key is mapped to an ordinary string property, so its value sits here like
        /// any other field.
        /// </summary>
        [DataMember(Name = "$type")]
        public string Type { get; set; }
        [DataMember(Name = "Id")]
        public string Id { get; set; }
        [DataMember(Name = "Alias")]
        public string Alias { get; set; }
        [DataMember(Name = "Title")]
        public string Title { get; set; }
        [DataMember(Name = "RdpFilePath")]
        public string RdpFilePath { get; set; }
        [DataMember(Name = "IconPath")]
        public string IconPath { get; set; }
        [DataMember(Name = "PngPath")]
        public string PngPath { get; set; }
        [DataMember(Name = "IconDimension")]
        public string IconDimension { get; set; }
        /// <summary>
        /// IsRemoteApp and ShowByDefault are strings, not bools, so a value such as "true" must be
        /// compared or parsed by the caller; a key absent from the data leaves the property null.
        /// </summary>
        [DataMember(Name = "IsRemoteApp")]
        public string IsRemoteApp { get; set; }
        [DataMember(Name = "ShowByDefault")]
        public string ShowByDefault { get; set; }
        [DataMember(Name = "ModelId")]
        public string ModelId { get; set; }
        [DataMember(Name = "RdpFileETag")]
        public string RdpFileETag { get; set; }
        [DataMember(Name = "IconETag")]
        public string IconETag { get; set; }
        [DataMember(Name = "PngETag")]
        public string PngETag { get; set; }
        [DataMember(Name = "ExecutableHash")]
        public string ExecutableHash { get; set; }

        /// <summary>
        /// Prints the fields in declaration order after base.ToString(), which yields the runtime
        /// type name.
        /// </summary>
        public override string ToString()
        {
            // A null field prints as an empty slot between commas, so each value keeps its
            // position in the line.
            return $"{base.ToString()}: {Type}, {Id}, {Alias}, {Title}, {RdpFilePath}, {IconPath}, {PngPath}, {IconDimension}, " +
                $"{IsRemoteApp}, {ShowByDefault}, {ModelId}, {RdpFileETag}, {IconETag}, {PngETag}, {ExecutableHash}";
        }
    }

    // Define schema for Subscriptions data (responses from Hub API)    
    [DataContract]
    public class TenantCollection
    {

        [DataMember(Name = "$type")]
        public string Type { get; set; }
        [DataMember(Name = "LastUpdated")]
        public string LastUpdated { get; set; }
        [DataMember(Name = "TenantId")]
        public string TenantId { get; set; }
        [DataMember(Name = "Title")]
        public string Title { get; set; }
        [DataMember(Name = "Description")]
        public string Description { get; set; }
        [DataMember(Name = "Url")]
        public string Url { get; set; }
        [DataMember(Name = "LogoPath")]
        public string LogoPath { get; set; }
        [DataMember(Name = "SupportUrl")]
        public string SupportUrl { get; set; }
        [DataMember(Name = "SupportPhoneNumber")]
        public string SupportPhoneNumber { get; set; }
        [DataMember(Name = "PrivacyUrl")]
        public string PrivacyUrl { get; set; }
        [DataMember(Name = "OperationResult")]
        public string OperationResult { get; set; }
        [DataMember(Name = "CurrentState")]
        public string CurrentState { get; set; }
        /// <summary>
        /// The key in the data is the singular RemoteResourceCollection while the property is
        /// plural; the key comes from Name, so the property can be renamed without changing the
        /// format, but editing Name changes which key fills the list.
        /// </summary>
        [DataMember(Name = "RemoteResourceCollection")]
        public List<RemoteResourceCollection> RemoteResourceCollections { get; set; }        
        [DataMember(Name = "ModelId")]
        public string ModelId { get; set; }
        
        /// <summary>
        /// The resource list is not printed in full; only its first entry, if any, is appended after
        /// the tenant fields.
        /// </summary>
        public override string ToString()
        {
            // With a null list, ?. yields null and the last slot prints empty; with an empty list,
            // FirstOrDefault returns null to the same effect.
            return $"{base.ToString()}: {Type}, {LastUpdated}, {TenantId}, {Title}, " +
                $"{Description}, {Url}, {LogoPath}, {SupportUrl}, {SupportPhoneNumber}," +
                $" {PrivacyUrl}, {OperationResult}, {CurrentState}, {ModelId}, {RemoteResourceCollections?.FirstOrDefault()}";
        }
    }
        
    /// <summary>
    /// Root of the feed; its TenantCollection list leads to every tenant and, through each tenant,
    /// to that tenant's resources.
    /// </summary>
    [DataContract]
    public class Subscriptions
    {
        [DataMember(Name = "$type")]
        public string Type { get; set; }
        [DataMember(Name = "CurrentVersion")]
        public string CurrentVersion { get; set; }
        [DataMember(Name = "Username")]
        public string Username { get; set; }
        /// <summary>
        /// Property and element type share the name TenantCollection; inside this class the bare
        /// name binds to the property, and the this. qualifier in ToString makes that explicit.
        /// </summary>
        [DataMember(Name = "TenantCollection")]
        public List<TenantCollection> TenantCollection { get; set; }
        [DataMember(Name = "LastUpdated")]
        public string LastUpdated { get; set; }
        [DataMember(Name = "LastSuccessfulUpdate")]
        public string LastSuccessfulUpdate { get; set; }
        [DataMember(Name = "Url")]
        public string Url { get; set; }
        [DataMember(Name = "ModelId")]
        public string ModelId { get; set; }
        [DataMember(Name = "ClaimsHint")]
        public string ClaimsHint { get; set; }
        [DataMember(Name = "OperationResult")]
        public string OperationResult { get; set; }        
        [DataMember(Name = "IsEmptyWorkspace")]
        public string IsEmptyWorkspace { get; set; }

        /// <summary>
        /// Username is printed before CurrentVersion, which is not declaration order. Anything
        /// parsing this line must follow the order used here, and only the first tenant, if any, is
        /// included.
        /// </summary>
        public override string ToString()
        {
            // The trailing slot is the first tenant's own ToString, which in turn ends with that
            // tenant's first resource, so the output nests two levels deep on one line.
            return $"{base.ToString()}: {Type}, {Username}, {CurrentVersion}, {LastUpdated}, " +
                $"{LastSuccessfulUpdate}, {Url}, {ModelId}, {ClaimsHint}, " +
                $"{OperationResult}, {IsEmptyWorkspace}, {this.TenantCollection?.FirstOrDefault()}";
        }
    }
}
