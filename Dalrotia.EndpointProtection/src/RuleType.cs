namespace Dalrotia.EndpointProtection
{
    /// <summary>
    /// Type of a firewall rule; e.g. read/write or execute program.
    /// </summary>
    public enum RuleType
    {
    }
}
