using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Dalrotia.EndpointProtection
{
    /// <summary>
    /// Struct to set AMSI Dump settings.
    /// </summary>
    [DataContract]
    public struct AmsiDumps
    {
        /// <summary>
        /// Whether or not malicious inputs should be written to /Library/Application Support/Dalrotia/AntiVir/tmp/AMSI/Scanner/Dumps
        /// </summary>
        [DataMember(Name = "enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// The directorory dumps should be written to
        /// </summary>
        [DataMember(Name = "directory")]
        [JsonConverter(typeof(LongPathPrefixConverter))]
        public string Directory { get; set; }
    }
}
