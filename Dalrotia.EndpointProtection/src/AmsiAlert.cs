using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Dalrotia.EndpointProtection
{
    /// <summary>
    /// Struct representing an AmsiAlert
    /// </summary>
    [DataContract]
    public struct AmsiAlert
    {
        /// <summary>
        /// Timestamp of the event
        /// </summary>
        [DataMember(Name = "timestamp")]
        public string timestamp { get; set; }

        /// <summary>
        /// Dalrotia Amsi engines result of the scanned buffer
        /// </summary>
        [DataMember(Name = "amsiResult")]
        public ulong amsiResult { get; set; }

        /// <summary>
        /// Remediation result of the scanned buffer
        /// </summary>
        [DataMember(Name = "remediateResult")]
        public AmsiRemediateResult remediateResult { get; set; }

        /// <summary>
        /// Dalrotia engine which was used to detect this event
        /// </summary>
        [DataMember(Name = "detectEngine")]
        public string detectEngine { get; set; }

        /// <summary>
        /// Dalrotia rule/signature which did trigger this event
        /// </summary>
        [DataMember(Name = "detectRule")]
        public string detectRule { get; set; }

        /// <summary>
        /// List of name of the malware if this was detected by a signature
        /// </summary>
        [DataMember(Name = "malwareNames")]
        public List<string> malwareNames { get; set; }

        /// <summary>
        /// SHA256 hash of the buffer accorded to this event
        /// </summary>
        [DataMember(Name = "dataHash")]
        public string dataHash { get; set; }

        /// <summary>
        /// Lenght/size of the data buffer
        /// </summary>
        [DataMember(Name = "dataSize")]
        public ulong dataSize { get; set; }

        /// <summary>
        /// If the buffer originates from a file, the path to the file
        /// </summary>
        [DataMember(Name = "dataFile")]
        [JsonConverter(typeof(LongPathPrefixConverter))]
        public string dataFile { get; set; }

        /// <summary>
        /// Detected type of content by avamsifltrng
        /// </summary>
        [DataMember(Name = "dataUnconfirmedType")]
        public string dataUnconfirmedType { get; set; }

        /// <summary>
        /// Flag indicating whether the buffer uses UTF8
        /// </summary>
        [DataMember(Name = "dataIsUtf8")]
        public bool dataIsUtf8 { get; set; }

        /// <summary>
        /// Flag indicating whether the buffer uses UTF16
        /// </summary>
        [DataMember(Name = "dataIsUtf16")]
        public bool dataIsUtf16 { get; set; }

        /// <summary>
        /// ID of the AMSI context this event belongs to
        /// </summary>
        [DataMember(Name = "amsiSessionId")]
        public ulong amsiSessionId { get; set; }

        /// <summary>
        /// AMSI client app name which did call/this event originated
        /// </summary>
        [DataMember(Name = "amsiAppName")]
        public string amsiAppName { get; set; }

        /// <summary>
        /// AMSI content name which was scanned
        /// </summary>
        [DataMember(Name = "amsiContentName")]
        public string amsiContentName { get; set; }

        /// <summary>
        /// ID of the process the event originated
        /// </summary>
        [DataMember(Name = "processPid")]
        public uint processPid { get; set; }

        /// <summary>
        /// Path to the executable file of the process the event originated
        /// </summary>
        [DataMember(Name = "processPath")]
        [JsonConverter(typeof(LongPathPrefixConverter))]
        public string processPath { get; set; }

        /// <summary>
        /// SHA256 hash of the content of the executable file of the process the event originated
        /// </summary>
        [DataMember(Name = "processHash")]
        public string processHash { get; set; }

        /// <summary>
        /// Command line of the process the event originated
        /// </summary>
        [DataMember(Name = "processCommandLine")]
        public string processCommandLine { get; set; }

        /// <summary>
        /// Flag indicating whether the executable file the event originated has a valid microsoft code integrity signature
        /// </summary>
        [DataMember(Name = "processCI")]
        public bool processCI { get; set; }

        /// <summary>
        /// ID of the parent process the event originated
        /// </summary>
        [DataMember(Name = "parentPid")]
        public uint parentPid { get; set; }

        /// <summary>
        /// Path to the executable file of the parent process the event originated
        /// </summary>
        [DataMember(Name = "parentPath")]
        [JsonConverter(typeof(LongPathPrefixConverter))]
        public string parentPath { get; set; }

        /// <summary>
        /// SHA256 hash of the content of the executable file of the parent process the event originated
        /// </summary>
        [DataMember(Name = "parentHash")]
        public string parentHash { get; set; }

        /// <summary>
        /// Command line of the parent process the event originated
        /// </summary>
        [DataMember(Name = "parentCommandLine")]
        public string parentCommandLine { get; set; }

        /// <summary>
        /// Flag indicating whether the executable file of the parent process origination the event has a valid microsoft code integrity signature
        /// </summary>
        [DataMember(Name = "parentCI")]
        public bool parentCI { get; set; }

        /// <summary>
        /// Additional informations provided by the Dalrotia AMSI Filterengine-DLL
        /// </summary>
        [DataMember(Name = "triggerInfo")]
        public string TriggerInfo { get; set; }
    }
}
