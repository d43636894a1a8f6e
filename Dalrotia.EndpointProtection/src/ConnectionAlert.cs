/*
 * Holds one connection alert as a data contract whose DataMember names are the JSON keys, so each
 * property is filled from the key named in its attribute. A key missing from the input leaves its
 * member at the struct default: 0, false or null.
 */
using System.Runtime.Serialization;

namespace Dalrotia.EndpointProtection
{
    /// <summary>
    ///     Struct representing a connection alert.
    /// </summary>
    [DataContract]
    public struct ConnectionAlert
    {
        [DataMember(Name = "time")]
        public string Time { get; set; }

        [DataMember(Name = "inspectId")]
        public string InspectId { get; set; }

        /// <summary>
        /// The process id is a ulong here, while SessionId below is an int.
        /// </summary>
        [DataMember(Name = "pid")]
        public ulong Pid { get; set; }

        /// <summary>
        /// Path carries no LongPathPrefixConverter, unlike the process paths in HttpRequestInfo and
        /// TlsHandshakeInfo, so its text is kept as it arrives.
        /// </summary>
        [DataMember(Name = "path")]
        public string Path { get; set; }

        [DataMember(Name = "sessionId")]
        public int SessionId { get; set; }

        [DataMember(Name = "sid")]
        public string Sid { get; set; }

        /// <summary>
        /// Direction is a plain bool here, while ConnectionRule uses the ConnectionDirection type; values are
        /// not interchangeable between the two.
        /// </summary>
        [DataMember(Name = "inbound")]
        public bool Inbound { get; set; }

        /// <summary>
        /// Family is a raw int, as in ConnectionRule, not an enum.
        /// </summary>
        [DataMember(Name = "family")]
        public int Family { get; set; }

        /// <summary>
        /// Local and remote address types use the AddressType enum shared with ConnectionRule.
        /// </summary>
        [DataMember(Name = "localAddressType")]
        public AddressType LocalAddressType { get; set; }

        [DataMember(Name = "localAddress")]
        public string LocalAddress { get; set; }

        [DataMember(Name = "localPort")]
        public int LocalPort { get; set; }

        [DataMember(Name = "remoteAddressType")]
        public AddressType RemoteAddressType { get; set; }

        [DataMember(Name = "remoteAddress")]
        public string RemoteAddress { get; set; }

        [DataMember(Name = "remoteDomain")]
        public string RemoteDomain { get; set; }

        /// <summary>
        /// Ports are plain ints here, whereas the HTTP and TLS info structs use ushort.
        /// </summary>
        [DataMember(Name = "remotePort")]
        public int RemotePort { get; set; }

        [DataMember(Name = "protocol")]
        public int Protocol { get; set; }
    }
}
