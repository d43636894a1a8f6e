namespace Dalrotia.EndpointProtection
{
    /// <summary>
    /// IP family of a connection (IPv4/IPv6).
    /// </summary>
    public enum IpFamily
    {
    }
}
