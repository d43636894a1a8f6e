using System.Runtime.Serialization;

namespace Dalrotia.EndpointProtection
{
    /// <summary>
    /// Struct to set AMSI Scanner.
    /// </summary>
    [DataContract]
    public struct AmsiScanner
    {
        /// <summary>
        /// Amount of AMSI handler threads which should idle since the service started, before the first scan request.
        /// </summary>
        [DataMember(Name = "threadsMinCount")]
        public ulong ThreadsMinCount { get; set; }

        /// <summary>
        /// Threshold, after idle handler threads are terminated.
        /// </summary>
        [DataMember(Name = "threadsMaxCount")]
        public ulong ThreadsMaxCount { get; set; }

        /// <summary>
        /// TTL of idle handler threads in seconds.
        /// </summary>
        [DataMember(Name = "threadsIdleTtl")]
        public ulong ThreadsIdleTtl { get; set; }

        /// <summary>
        /// Amount of requests queued in the worker threads before hasclient requests are declined.
        /// </summary>
        [DataMember(Name = "queueMaxSize")]
        public ulong QueueMaxSize { get; set; }
    }
}
