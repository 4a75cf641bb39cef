// Stand-in for the vendor's hub server, which is outside the product. It answers only the requests
// the product sends, computing each answer from the request and from a data file read at start
// ("{base}" in it stands for this stand-in's own address), and serves download files from a folder.
//   Hub.exe <port> <data.json> [<files folder>]        listens on http://127.0.0.1:<port>/
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using BrataNo.Core.Common.Crypto;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class Hub
{
    private const string HubKey = "<encryption-key>";
    private const string RequestKey = "AES_KEY_PLACEHOLDER";
    private static JObject Data;
    private static string Files;

    public static void Main(string[] args)
    {
        string address = "http://127.0.0.1:" + args[0];
        Data = JObject.Parse(File.ReadAllText(args[1]).Replace("{base}", address));
        Files = args.Length > 2 ? args[2] : Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[1])), "files");
        var listener = new HttpListener();
        listener.Prefixes.Add(address + "/");
        listener.Start();
        Console.WriteLine("Hub stand-in listening on " + address);
        while (true)
        {
            var context = listener.GetContext();
            try
            {
                Answer(context);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                context.Response.StatusCode = 500;
            }
            context.Response.Close();
        }
    }

    private static void Answer(HttpListenerContext context)
    {
        string path = context.Request.Url.AbsolutePath;
        Console.WriteLine(context.Request.HttpMethod + " " + path);
        if (context.Request.HttpMethod == "GET")
        {
            if (path.StartsWith("/files/"))
            {
                string file = Path.Combine(Files, Path.GetFileName(path));
                if (!File.Exists(file))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                byte[] bytes = File.ReadAllBytes(file);
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            else if (path == (string)Data["validation-configuration-path"])
            {
                Reply(context, Data["validation-configuration"]);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            return;
        }

        NameValueCollection form;
        using (var reader = new StreamReader(context.Request.InputStream))
        {
            form = HttpUtility.ParseQueryString(reader.ReadToEnd());
        }
        string key;
        JObject request = Decrypt(form["message"], out key);
        if (request == null)
        {
            context.Response.StatusCode = 400;
            return;
        }
        Console.WriteLine(request.ToString(Formatting.None));
        if (key == RequestKey)
        {
            Reply(context, Validation(request));
        }
        else if (request["institution-request"] != null)
        {
            Reply(context, Institution((string)request.SelectToken("institution-request.request-data.institution-id")));
        }
        else if (request["version-request"] != null)
        {
            Reply(context, Versions((string)request.SelectToken("version-request.request-data.institution-id")));
        }
        else if (request["fingerprint-request"] != null)
        {
            Reply(context, Fingerprint((string)request.SelectToken("fingerprint-request.request-data.md5-hash")));
        }
        else if (request["message-request"] != null)
        {
            Reply(context, ClientMessage((string)request.SelectToken("message-request.request-data.message-id")));
        }
        else if ((string)request.SelectToken("client-action-response.action") == "jukebox-launch")
        {
            Reply(context, Launch((string)request.SelectToken("client-action-response.response-data.launch-data.application_id")));
        }
        else
        {
            context.Response.StatusCode = 404;
        }
    }

    private static JObject Institution(string institutionId)
    {
        string url = (string)Data["institutions"][institutionId ?? ""];
        return url == null
            ? Envelope("institution-response", false, Failure("404", "Unknown institution " + institutionId))
            : Envelope("institution-response", true, Encrypt(new JObject { ["jallatia-url"] = url }));
    }

    private static JObject Versions(string institutionId)
    {
        return Data["institutions"][institutionId ?? ""] == null
            ? Envelope("version-response", false, Failure("404", "Unknown institution " + institutionId))
            : Envelope("version-response", true, Encrypt(Data["versions"]));
    }

    private static JObject Fingerprint(string md5)
    {
        string thumbprint = (string)Data["thumbprints"][md5 ?? ""];
        return thumbprint == null
            ? Envelope("fingerprint-response", false, Failure("404", "Unknown file " + md5))
            : Envelope("fingerprint-response", true, new JObject { ["fingerprint-algorithm"] = "sha1", ["fingerprint"] = thumbprint });
    }

    private static JObject ClientMessage(string messageId)
    {
        JToken message = Data["messages"][messageId ?? ""];
        if (message == null)
        {
            return Envelope("message-response", false, Failure("404", "Unknown message " + messageId));
        }
        byte[] json = Encoding.UTF8.GetBytes(message.ToString(Formatting.None));
        string encrypted = Convert.ToBase64String(AesCrypto.AesEncrypt(json, Encoding.UTF8.GetBytes(RequestKey)));
        return Envelope("message-response", true, new JObject { ["client-message"] = "elmerixhub://" + encrypted });
    }

    private static JObject Launch(string applicationId)
    {
        JToken launch = Data["launches"][applicationId ?? ""];
        if (launch == null)
        {
            return Envelope("jukebox-launch-response", false, Failure("404", "Unknown application " + applicationId));
        }
        string token = (string)launch["token-contents"];
        return Envelope("jukebox-launch-response", true, new JObject
        {
            ["token-contents"] = token,
            ["cp-application-guid"] = launch["cp-application-guid"],
            ["content-length"] = token.Length / 2
        });
    }

    /// <summary>
    /// Validation data are accepted when they carry a session id the data file knows.
    /// </summary>
    private static JObject Validation(JObject request)
    {
        string sessionId = request.SelectTokens("$..session-id").Select(t => (string)t).FirstOrDefault();
        return Data["sessions"].Any(s => (string)s == sessionId)
            ? Envelope("validation-response", true, new JObject { ["institution-id"] = request.SelectTokens("$..institution-id").FirstOrDefault() })
            : Envelope("validation-response", false, Failure("403", "Unknown session " + sessionId));
    }

    private static JObject Envelope(string name, bool success, JToken responseData)
    {
        return new JObject { [name] = new JObject { ["result"] = success ? "success" : "failure", ["response-data"] = responseData } };
    }

    private static JObject Failure(string code, string message)
    {
        return new JObject { ["code"] = code, ["message"] = message };
    }

    private static string Encrypt(JToken data)
    {
        return Convert.ToBase64String(AesCrypto.AesEncrypt(Encoding.UTF8.GetBytes(data.ToString(Formatting.None)), Encoding.UTF8.GetBytes(HubKey)));
    }

    /// <summary>
    /// Requests to the hub are encrypted with the hub key; validation data with the request key.
    /// </summary>
    private static JObject Decrypt(string message, out string key)
    {
        foreach (string candidate in new[] { HubKey, RequestKey })
        {
            key = candidate;
            try
            {
                byte[] json = AesCrypto.AesDecrypt(Convert.FromBase64String(message), Encoding.UTF8.GetBytes(candidate));
                return JObject.Parse(Encoding.UTF8.GetString(json).TrimStart('\uFEFF'));
            }
            catch (Exception e) when (e is CryptographicException || e is JsonException || e is ArgumentException || e is FormatException)
            {
            }
        }
        key = null;
        return null;
    }

    private static void Reply(HttpListenerContext context, JToken body)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
        context.Response.ContentType = "application/json";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
    }
}
