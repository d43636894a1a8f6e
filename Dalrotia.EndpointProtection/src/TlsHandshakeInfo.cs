/*
 * Describes the connection behind one TLS handshake alert as a data contract whose members map to
 * the JSON keys in their attributes. Its fields match HttpRequestInfo except Tag and Domain.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Dalrotia.EndpointProtection
{
    /// <summary>
    ///     Struct containing information for an TLS alert.
    /// </summary>
    [DataContract]
    public struct TlsHandshakeInfo
    {
        [DataMember(Name = "tag")]
        public ulong Tag { get; set; }

        [DataMember(Name = "connectionId")]
        public ulong ConnectionId { get; set; }

        /// <summary>
        /// Domain takes the place of Url in HttpRequestInfo.
        /// </summary>
        [DataMember(Name = "domain")]
        public string Domain { get; set; }

        [DataMember(Name = "pid")]
        public ulong Pid { get; set; }

        [DataMember(Name = "sessionId")]
        public ulong SessionId { get; set; }

        /// <summary>
        /// Goes through LongPathPrefixConverter on read and write, like other process paths in
        /// these structs.
        /// </summary>
        [DataMember(Name = "processPath")]
        [JsonConverter(typeof(LongPathPrefixConverter))]
        public string ProcessPath { get; set; }

        [DataMember(Name = "userGuidStr")]
        public string UserGuidStr { get; set; }

        [DataMember(Name = "direction")]
        public ConnectionDirection Direction { get; set; }

        [DataMember(Name = "ipFamily")]
        public IpFamily IpFamily { get; set; }

        /// <summary>
        /// A field, not a property, yet serialized because of its DataMember attribute.
        /// </summary>
        [DataMember(Name = "destinationIp")]
        public string DestinationIp;

        /// <summary>
        /// A ushort, so ports range 0 to 65535.
        /// </summary>
        [DataMember(Name = "destinationPort")]
        public ushort DestinationPort { get; set; }

        [DataMember(Name = "ianaProtocol")]
        public IanaProtocol IanaProtocol { get; set; }
    }
}
