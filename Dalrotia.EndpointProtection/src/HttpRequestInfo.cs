/*
 * Describes the connection behind one HTTP request alert as a data contract, matching members to
 * the JSON keys named in their attributes. It shares its connection fields and their types with
 * TlsHandshakeInfo; only RequestId and Url differ.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Dalrotia.EndpointProtection
{
    /// <summary>
    ///     Struct containing information for an HTTP request alert.
    /// </summary>
    [DataContract]
    public struct HttpRequestInfo
    {
        [DataMember(Name = "connectionId")]
        public ulong ConnectionId { get; set; }

        [DataMember(Name = "requestId")]
        public ulong RequestId { get; set; }

        [DataMember(Name = "url")]
        public string Url { get; set; }

        [DataMember(Name = "pid")]
        public ulong Pid { get; set; }

        [DataMember(Name = "sessionId")]
        public ulong SessionId { get; set; }

        /// <summary>
        /// The converter on this property changes how the path text is read and written.
        /// </summary>
        [DataMember(Name = "processPath")]
        [JsonConverter(typeof(LongPathPrefixConverter))]
        public string ProcessPath { get; set; }

        [DataMember(Name = "userGuidStr")]
        public string UserGuidStr { get; set; }

        /// <summary>
        /// Direction uses the ConnectionDirection enum, not the bool found in ConnectionAlert.
        /// </summary>
        [DataMember(Name = "direction")]
        public ConnectionDirection Direction { get; set; }

        [DataMember(Name = "ipFamily")]
        public IpFamily IpFamily { get; set; }

        /// <summary>
        /// A public field rather than a property, still serialized because it carries DataMember.
        /// </summary>
        [DataMember(Name = "destinationIp")]
        public string DestinationIp;

        /// <summary>
        /// A ushort holds ports 0 to 65535.
        /// </summary>
        [DataMember(Name = "destinationPort")]
        public ushort DestinationPort { get; set; }

        [DataMember(Name = "ianaProtocol")]
        public IanaProtocol IanaProtocol { get; set; }
    }
}
