using System.Runtime.Serialization;

namespace Dalrotia.EndpointProtection
{
    /// <summary>
    /// Info on a detected file/url
    /// </summary>
    [DataContract]
    public struct InfoOnFileDetected
    {
        /// <summary>
        /// Url the file was received from
        /// </summary>
        [DataMember(Name = "url")]
        public string Url { get; set; }

        /// <summary>
        /// Size of the file in bytes
        /// </summary>
        [DataMember(Name = "fileSize")]
        public ulong FileSize { get; set; }

        /// <summary>
        /// Detection name
        /// </summary>
        [DataMember(Name = "detectionName")]
        public string DetectionName { get; set; }

        /// <summary>
        /// MIME type
        /// </summary>
        [DataMember(Name = "contentType")]
        public string ContentType { get; set; }

        /// <summary>
        /// Process Id that was detected
        /// </summary>
        [DataMember(Name = "processId")]
        public int ProcessId { get; set; }

        /// <summary>
        /// Process path that was detected
        /// </summary>
        [DataMember(Name = "processPath")]
        public string ProcessPath { get; set; }
    }
}
