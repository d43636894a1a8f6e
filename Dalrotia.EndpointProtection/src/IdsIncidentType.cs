namespace Dalrotia.EndpointProtection
{
    /// <summary>
    /// Type of an intrusion/network anomaly incident.
    /// </summary>
    public enum IdsIncidentType
    {
    }
}
