namespace Dalrotia.EndpointProtection
{
    /// <summary>
    /// IANA protocol number of a connection.
    /// </summary>
    public enum IanaProtocol
    {
    }
}
