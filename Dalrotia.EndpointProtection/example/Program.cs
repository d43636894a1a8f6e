using System;
using System.IO;
using Dalrotia.EndpointProtection;
using Newtonsoft.Json;

namespace Dalrotia.EndpointProtection.Example
{
    /// <summary>
    /// Reads a JSON file into the named struct and writes it back as indented JSON.
    /// Usage: Example STRUCT FILE, e.g. Example AmsiAlert amsi-alert.json
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: Dalrotia.EndpointProtection.Example STRUCT FILE");
                return 2;
            }

            var type = typeof(AmsiAlert).Assembly.GetType("Dalrotia.EndpointProtection." + args[0]);
            if (type == null)
            {
                Console.Error.WriteLine("No struct named " + args[0] + " in Dalrotia.EndpointProtection");
                return 2;
            }

            var value = JsonConvert.DeserializeObject(File.ReadAllText(args[1]), type);
            Console.WriteLine(JsonConvert.SerializeObject(value, Formatting.Indented));
            return 0;
        }
    }
}
