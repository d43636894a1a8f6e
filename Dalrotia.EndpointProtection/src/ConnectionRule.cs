using System.Runtime.Serialization;

namespace Dalrotia.EndpointProtection
{
    /// <summary>
    ///     Info for adding connection rules.
    /// </summary>
    [DataContract]
    public struct ConnectionRule
    {
        /// <summary>
        ///     Process Id of the process.
        /// </summary>
        [DataMember(Name = "pid")]
        public ulong Pid { get; set; }

        /// <summary>
        ///     Direction of the connection.
        /// </summary>
        [DataMember(Name = "direction")]
        public ConnectionDirection Direction { get; set; }

        /// <summary>
        ///     Connection Family (IPv4/IPv6).
        /// </summary>
        [DataMember(Name = "family")]
        public int Family { get; set; }

        /// <summary>
        ///     Local address of the connection.
        /// </summary>
        [DataMember(Name = "localAddress")]
        public string LocalAddress { get; set; }

        /// <summary>
        ///     Local address type of the connection.
        /// </summary>
        [DataMember(Name = "localAddressType")]
        // ReSharper disable once MemberHidesStaticFromOuterClass
        public AddressType LocalAddressType { get; set; }

        /// <summary>
        ///     Local port of the connection.
        /// </summary>
        [DataMember(Name = "localPort")]
        public int LocalPort { get; set; }

        /// <summary>
        ///     Remote address of the connection.
        /// </summary>
        [DataMember(Name = "remoteAddress")]
        public string RemoteAddress { get; set; }

        /// <summary>
        ///     Remote address type of the connection.
        /// </summary>
        [DataMember(Name = "remoteAddressType")]
        // ReSharper disable once MemberHidesStaticFromOuterClass
        public AddressType RemoteAddressType { get; set; }

        /// <summary>
        ///     Remote port of the connection.
        /// </summary>
        [DataMember(Name = "remotePort")]
        public int RemotePort { get; set; }

        /// <summary>
        ///     Connection Protocol (TCP/UDP).
        /// </summary>
        [DataMember(Name = "protocol")]
        public int Protocol { get; set; }
    }
}
