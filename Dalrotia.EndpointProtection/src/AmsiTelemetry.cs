using System.Runtime.Serialization;

namespace Dalrotia.EndpointProtection
{
    /// <summary>
    /// Struct to set AMSI Telemetry settings.
    /// </summary>
    [DataContract]
    public struct AmsiTelemetry
    {
        /// <summary>
        /// Whether or not telemetry should be send to Dalrotia.
        /// </summary>
        [DataMember(Name = "reportStatistics")]
        public bool ReportStatistics { get; set; }

        /// <summary>
        /// Whether or not unknown/malicious buffers should be send to Dalrotia for analysis.
        /// </summary>
        [DataMember(Name = "reportSamples")]
        public bool ReportSamples { get; set; }
    }
}
