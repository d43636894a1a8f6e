namespace Dalrotia.EndpointProtection
{
    /// <summary>
    /// Source of a firewall rule.
    /// </summary>
    public enum RuleSource
    {
    }
}
