// Stand-in for the vendor API server (a server that can't be had here): takes the API client's calls
// on this machine, records and prints each, and serves an app package by zipping the folder named
// after the artifact type.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Norvevik.Antivirus.ApiServer
{
    public sealed class ApiServer : IDisposable
    {
        /// <summary>
        /// Each POST's path and the body field that names its device.
        /// </summary>
        private static readonly Dictionary<string, string> PostIdFields = new Dictionary<string, string>
        {
            ["devices/register"] = "customerId",
            ["events/terms-accepted"] = "customerId",
            ["events/uninstalled"] = "deviceId"
        };

        private readonly HttpListener listener = new HttpListener();
        private readonly string basePath;
        private readonly string packagesFolder;
        private readonly List<ApiCall> calls = new List<ApiCall>();

        public ApiServer(string prefix, string packagesFolder)
        {
            listener.Prefixes.Add(prefix);
            basePath = new Uri(prefix).AbsolutePath;
            this.packagesFolder = packagesFolder;
        }

        /// <summary>
        /// The calls taken so far, in order.
        /// </summary>
        public List<ApiCall> Calls
        {
            get
            {
                lock (calls)
                {
                    return new List<ApiCall>(calls);
                }
            }
        }

        public void Start()
        {
            listener.Start();
            Task.Run(ListenAsync);
        }

        public void Dispose()
        {
            listener.Close();
        }

        private async Task ListenAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }

                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Substring(basePath.Length);
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            var call = new ApiCall(request.HttpMethod, path, request.QueryString["deviceId"],
                body.Length == 0 ? null : JObject.Parse(body));
            lock (calls)
            {
                calls.Add(call);
            }

            Console.WriteLine("API: " + request.HttpMethod + " " + request.Url.PathAndQuery + " " + body);
            using var response = context.Response;
            if (request.HttpMethod == "POST" && PostIdFields.TryGetValue(path, out var idField))
            {
                response.StatusCode = string.IsNullOrEmpty((string)call.Body?[idField]) ? 400 : 200;
            }
            else if (request.HttpMethod == "GET" && path.StartsWith("installers/"))
            {
                SendPackage(response, Path.Combine(packagesFolder, path.Substring("installers/".Length)));
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        private static void SendPackage(HttpListenerResponse response, string packageFolder)
        {
            if (!Directory.Exists(packageFolder))
            {
                response.StatusCode = 404;
                return;
            }

            var zipPath = Path.GetTempFileName();
            File.Delete(zipPath);
            ZipFile.CreateFromDirectory(packageFolder, zipPath);
            var package = File.ReadAllBytes(zipPath);
            File.Delete(zipPath);
            response.ContentLength64 = package.Length;
            response.OutputStream.Write(package, 0, package.Length);
        }
    }

    /// <summary>
    /// One call to the API: method, path below the API's base, the deviceId of its query, its JSON body.
    /// </summary>
    public class ApiCall
    {
        public ApiCall(string method, string path, string queryDeviceId, JObject body)
        {
            Method = method;
            Path = path;
            QueryDeviceId = queryDeviceId;
            Body = body;
        }

        public string Method { get; }

        public string Path { get; }

        public string QueryDeviceId { get; }

        public JObject Body { get; }
    }
}
