/*
 * Converts messages between UTF-8 JSON bytes and typed objects, and stores launch data in the temp
 * folder in encrypted form. Deserialize first reads a message as a generic JsonRequest and checks
 * its MessageFormat against a registry value. It then maps the Action string and, for launches,
 * the ApplicationType string to enums, which choose the concrete type the same bytes are read into
 * a second time. Unrecognised strings fall back to Validate and Jukebox rather than failing.
 * SaveCitrixData and LoadCitrixData use the same file names and key, so each reads exactly what
 * the other writes.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using BrataNo.Core.Common.Crypto;
using BrataNo.Core.Common.RegistryAccess;
using BrataNo.Core.Common.Wrapper.DataRequest;

namespace Utilities.Json
{
    public class JsonSerializer
    {

        /// <summary>
        /// Reverses SaveCitrixData: each temp file holds Base64 text of AES-encrypted UTF-8. A
        /// missing file throws FileNotFoundException, and decoding errors also propagate, because
        /// nothing here catches them.
        /// </summary>
        public static Dictionary<string, string> LoadCitrixData(out string selfServiceLauncher)
        {
            // GetTempPath returns a path ending in a directory separator, so plain concatenation
            // with the file name forms a valid path.
            string tempFilePath = Path.GetTempPath();

            byte[] citrixDataBytes = Convert.FromBase64String(File.ReadAllText(tempFilePath + "s2citixdata"));

            byte[] decodedCitrixData = AesCrypto.AesDecrypt(citrixDataBytes, Encoding.UTF8.GetBytes("<encryption-key>"));
            Dictionary<string, string> citrixCommandLaunchLines = JsonConvert.DeserializeObject<Dictionary<string, string>>(Encoding.UTF8.GetString(decodedCitrixData));

            // The out parameter first holds the file's Base64 text and is then overwritten with
            // the decrypted launcher text.
            selfServiceLauncher = File.ReadAllText(tempFilePath + "s2citrixlauncher");
            byte[] decodedLauncherData = AesCrypto.AesDecrypt(Convert.FromBase64String(selfServiceLauncher), Encoding.UTF8.GetBytes("<encryption-key>"));
            selfServiceLauncher = Encoding.UTF8.GetString(decodedLauncherData);

            return citrixCommandLaunchLines;
        }
        /// <summary>
        /// Each call overwrites both temp files, because File.WriteAllText creates or truncates
        /// them.
        /// </summary>
        public static void SaveCitrixData(Dictionary<string, string> citrixCommandLaunchLines, string selfServiceLauncher)
        {
            string tempFilePath = Path.GetTempPath();

            // The dictionary becomes a JSON object of string pairs, which is the shape
            // LoadCitrixData deserializes back.
            string citrixDataJson = JsonConvert.SerializeObject(citrixCommandLaunchLines);
            var encryptedCitrixData = AesCrypto.AesEncrypt(Encoding.UTF8.GetBytes(citrixDataJson), Encoding.UTF8.GetBytes("<encryption-key>"));
            File.WriteAllText(tempFilePath + "s2citixdata", Convert.ToBase64String(encryptedCitrixData));

            var encryptedLauncher = AesCrypto.AesEncrypt(Encoding.UTF8.GetBytes(selfServiceLauncher), Encoding.UTF8.GetBytes("<encryption-key>"));
            File.WriteAllText(tempFilePath + "s2citrixlauncher", Convert.ToBase64String(encryptedLauncher));
        }

        /// <summary>
        /// Returns null on every failure, because the catch swallows all exceptions: bad JSON, a
        /// format mismatch, or a null body. An action mapped to GetLaunchInfo matches no branch and
        /// also yields null.
        /// </summary>
        public static JsonIncomingRequest Deserialize(byte[] message)
        {
            try
            {
                // DeserializeRequest yields a JsonRequest or null, so this cast cannot throw. A
                // null result instead fails on the RequestBody access below, and the catch returns
                // null.
                JsonRequest baseObject = (JsonRequest)DeserializeRequest(message);

                if (MessageFormatValid(baseObject.RequestBody.MessageFormat))
                {
                    JsonRequestType requestType = GetRequestType(baseObject.RequestBody.Action);

                    // Both launch actions share one dispatch on ApplicationType, which reparses
                    // the whole message into the matching concrete type.
                    if (requestType == JsonRequestType.MultiLaunch || requestType == JsonRequestType.Launch)
                    {
                        JsonLaunchRequestType launchRequestType = GetLaunchRequestType(baseObject.RequestBody.ApplicationType);
                        // All three local variants are read into the same JsonLocalLaunchRequest
                        // type.
                        if (launchRequestType == JsonLaunchRequestType.Local || launchRequestType == JsonLaunchRequestType.LocalAppPath || launchRequestType == JsonLaunchRequestType.LocalInstallerKey)
                        {
                            return DeserializeLocalLaunchRequest(message);
                        }
                        else if (launchRequestType == JsonLaunchRequestType.Citrix)
                        {
                            return DeserializeCitrixLaunchRequest(message);
                        }
                        else if (launchRequestType == JsonLaunchRequestType.Sccm)
                        {
                            return DeserializeSccmLaunchRequest(message);
                        }
                        else if (launchRequestType == JsonLaunchRequestType.Protocol)
                        {
                            return DeserializeResponse<JsonProtocolLaunchRequest>(message);
                        }
                        else if (launchRequestType == JsonLaunchRequestType.ParallelsRdp)
                        {
                            return DeserializeResponse<JsonParallelsRdpLaunchRequest>(message);
                        }
                        else if (launchRequestType == JsonLaunchRequestType.RemoteDesktop)
                        {
                            return DeserializeResponse<JsonRemoteDesktopRdpLaunchRequest>(message);
                        }
                        else
                        {
                            // Reached for Jukebox, which GetLaunchRequestType returns for any
                            // unmatched or missing ApplicationType.
                            return DeserializeLaunchRequest(message);
                        }
                    }
                    else if (requestType == JsonRequestType.Validate)
                    {
                        return DeserializeValidateRequest(message);
                    }
                    else if (requestType == JsonRequestType.RetrieveMessage)
                    {
                        return DeserializeResponse<JsonRetrieveMessageRequest>(message);
                    }
                }

            }
            catch (Exception)
            {
            }
            return null;
        }


        /// <summary>
        /// Catches only JsonSerializationException and returns null for it; Newtonsoft's
        /// JsonReaderException for malformed text is not caught here. The as cast also returns null
        /// when the result is not a T.
        /// </summary>
        public static T DeserializeResponse<T>(byte[] data) where T : class
        {
            try
            {
                using (MemoryStream stream = new MemoryStream(data))
                {
                    using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                    {
                        return Newtonsoft.Json.JsonSerializer.Create().Deserialize(sr, typeof(T)) as T;
                    }
                }
            }
            catch (Newtonsoft.Json.JsonSerializationException)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Encoding.GetBytes never emits a byte-order mark, so the output starts directly with the
        /// JSON text.
        /// </summary>
        public static byte[] Serialize(object request)
        {
            string serializedRequest = JsonConvert.SerializeObject(request);
            return Encoding.UTF8.GetBytes(serializedRequest);
            
        }

        /// <summary>
        /// Chosen by overload resolution only when the argument's static type is
        /// JsonVersionRequest. The StreamWriter with Encoding.UTF8 writes a three-byte byte-order
        /// mark at the start of the empty stream, unlike the object overload.
        /// </summary>
        public static byte[] Serialize(JsonVersionRequest request)
        {
            using (MemoryStream stream = new MemoryStream())
            {

                using (StreamWriter sw = new StreamWriter(stream, Encoding.UTF8))
                {
                    Newtonsoft.Json.JsonSerializer.Create().Serialize(sw, request);
                }

                // Disposing the writer first flushes its buffer and closes the stream; ToArray
                // still returns the bytes of a closed MemoryStream.
                return stream.ToArray();
            }

        }



        /// <summary>
        /// Reads only as the base JsonRequest, so Deserialize can inspect the RequestBody fields
        /// before choosing a concrete type.
        /// </summary>
        public static JsonIncomingRequest DeserializeRequest(byte[] data)
        {
           

            using (MemoryStream stream = new MemoryStream(data))
            {
                using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                {
                   return Newtonsoft.Json.JsonSerializer.Create().Deserialize(sr, typeof(JsonRequest)) as JsonRequest;
                }
            }
        }
        /// <summary>
        /// This and the typed readers below catch nothing, so any JSON error reaches the caller,
        /// unlike DeserializeResponse.
        /// </summary>
        public static JsonValidateRequest DeserializeValidateRequest(byte[] data)
        {
            

            using (MemoryStream stream = new MemoryStream(data))
            {
                using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                {
                      return Newtonsoft.Json.JsonSerializer.Create().Deserialize(sr, typeof(JsonValidateRequest)) as JsonValidateRequest;
                }
            }
        }
        public static JsonVirtualLaunchRequest DeserializeLaunchRequest(byte[] data)
        {
           
            using (MemoryStream stream = new MemoryStream(data))
            {
                using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                {
                     return Newtonsoft.Json.JsonSerializer.Create().Deserialize(sr, typeof(JsonVirtualLaunchRequest)) as JsonVirtualLaunchRequest;
                }
            }
        }
        public static JsonLocalLaunchRequest DeserializeLocalLaunchRequest(byte[] data)
        {
           
            using (MemoryStream stream = new MemoryStream(data))
            {
                using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                {
                      return Newtonsoft.Json.JsonSerializer.Create().Deserialize(sr, typeof(JsonLocalLaunchRequest)) as JsonLocalLaunchRequest;
                }
            }
        }
        public static JsonSccmLaunchRequest DeserializeSccmLaunchRequest(byte[] data)
        {
            
            using (MemoryStream stream = new MemoryStream(data))
            {
                using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                {
                      return Newtonsoft.Json.JsonSerializer.Create().Deserialize(sr, typeof(JsonSccmLaunchRequest)) as JsonSccmLaunchRequest;
                }
            }
        }
        public static JsonCitrixLaunchRequest DeserializeCitrixLaunchRequest(byte[] data)
        {
            
            using (MemoryStream stream = new MemoryStream(data))
            {
                using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                {
                      return Newtonsoft.Json.JsonSerializer.Create().Deserialize(sr, typeof(JsonCitrixLaunchRequest)) as JsonCitrixLaunchRequest;
                }
            }
        }

        /// <summary>
        /// An action that matches none of the four constants, null included, is treated as
        /// Validate.
        /// </summary>
        private static JsonRequestType GetRequestType(string request)
        {

            if (JsonRequestTypes.MultilaunchRequest.Equals(request))
            {
                return JsonRequestType.MultiLaunch;
            }
            else if (JsonRequestTypes.LaunchRequest.Equals(request))
            {
                return JsonRequestType.Launch;
            }
            else if (JsonRequestTypes.GetLaunchInfoRequest.Equals(request))
            {
                return JsonRequestType.GetLaunchInfo;
            }
            else if (JsonRequestTypes.RetrieveMessage.Equals(request))
            {
                return JsonRequestType.RetrieveMessage;
            }
            return JsonRequestType.Validate;
        }

        /// <summary>
        /// The constants are tested in order; any other value, null included, falls through to
        /// Jukebox.
        /// </summary>
        private static JsonLaunchRequestType GetLaunchRequestType(string request)
        {
            if (JsonLaunchRequestTypes.CitrixLaunch.Equals(request))
            {
                return JsonLaunchRequestType.Citrix;
            }
            else if (JsonLaunchRequestTypes.LocalLaunch.Equals(request))
            {
                return JsonLaunchRequestType.Local;
            }
            else if (JsonLaunchRequestTypes.LocalLaunchAppPath.Equals(request))
            {
                return JsonLaunchRequestType.LocalAppPath;
            }
            else if (JsonLaunchRequestTypes.LocalLaunchInstallerKey.Equals(request))
            {
                return JsonLaunchRequestType.LocalInstallerKey;
            }
            else if (JsonLaunchRequestTypes.SccmLaunch.Equals(request))
            {
                return JsonLaunchRequestType.Sccm;
            }
            else if (JsonLaunchRequestTypes.ProtocolLaunch.Equals(request))
            {
                return JsonLaunchRequestType.Protocol;
            }
            else if (JsonLaunchRequestTypes.ParallelsRdpLaunch.Equals(request))
            {
                return JsonLaunchRequestType.ParallelsRdp;
            }
            else if (JsonLaunchRequestTypes.RemoteDesktopLaunch.Equals(request))
            {
                return JsonLaunchRequestType.RemoteDesktop;
            }
            return JsonLaunchRequestType.Jukebox;
        }

        /// <summary>
        /// Both the registry value and the message value must be non-empty and equal, so a missing
        /// or empty registry entry rejects every message.
        /// </summary>
        private static bool MessageFormatValid(string messageFormat)
        {
            string storedFormat = RegistryReader.ReadFromRegistry(RegistryConstants.ElmerixRegistryRoot, RegistryConstants.MessageFormat);

            if (String.IsNullOrEmpty(storedFormat) || String.IsNullOrEmpty(messageFormat))
            {
                return false;
            }
            else if (storedFormat.Equals(messageFormat))
            {
                return true;
            }

            return false;
        }
    }
}
