using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Dalrotia.EndpointProtection
{
    /// <summary>
    ///     Struct representing an AMSI exclusion.
    /// </summary>
    [DataContract]
    public struct AmsiExcludedBuffer
    {
        /// <summary>
        ///     Timestamp of last scan
        /// </summary>
        [DataMember(Name = "timeStamp")]
        public DateTime TimeStamp { get; set; }

        /// <summary>
        ///     Excluded data file location (maybe empty if not a file, check dataFile)
        /// </summary>
        [DataMember(Name = "dataFile")]
        [JsonConverter(typeof(LongPathPrefixConverter))]
        public string DataFile { get; set; }

        /// <summary>
        ///     Process path which owns data file (maybe empty if dataFile not set)
        /// </summary>
        [DataMember(Name = "processPath")]
        [JsonConverter(typeof(LongPathPrefixConverter))]
        public string ProcessPath { get; set; }

        /// <summary>
        ///     Dalrotia AMSI Filterengine-DLL provided info
        /// </summary>
        [DataMember(Name = "triggerInfo")]
        public string TriggerInfo { get; set; }

    }
}
