namespace Dalrotia.EndpointProtection
{
    /// <summary>
    /// Type of a connection's local or remote address.
    /// </summary>
    public enum AddressType
    {
    }
}
