using System.Runtime.Serialization;

namespace Dalrotia.EndpointProtection
{
    /// <summary>
    ///     Struct representing an inspect answer.
    /// </summary>
    [DataContract]
    public struct InspectAnswer
    {
        /// <summary>
        ///     Inspection ID
        /// </summary>
        [DataMember(Name = "inspectId")]
        public int InspectId { get; set; }

        /// <summary>
        ///     Action to take
        /// </summary>
        [DataMember(Name = "action")]
        public RuleAction Action { get; set; }
    }
}
