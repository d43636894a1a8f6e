using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace Norvevik.Antivirus.ApiServer
{
    /// <summary>
    /// Usage: ApiServer [PREFIX] [PACKAGES_FOLDER]; by default the ApiBasePath of CustomAction.config and
    /// the packages folder beside this project. Runs until Ctrl+C.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["ApiBasePath"];
            var packagesFolder = args.Length > 1 ? args[1] : Path.Combine("stubs", "ApiServer", "packages");
            using var server = new ApiServer(prefix, Path.GetFullPath(packagesFolder));
            server.Start();
            Console.WriteLine("API stand-in listening on " + prefix + ", packages from " + packagesFolder);
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (_, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.WaitOne();
        }
    }
}
