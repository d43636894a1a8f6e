namespace Dalrotia.EndpointProtection
{
    /// <summary>
    /// Direction of a connection.
    /// </summary>
    public enum ConnectionDirection
    {
    }
}
