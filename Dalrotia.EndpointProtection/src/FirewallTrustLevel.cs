namespace Dalrotia.EndpointProtection
{
    /// <summary>
    /// Trust level of a firewall rule's process.
    /// </summary>
    public enum FirewallTrustLevel
    {
    }
}
