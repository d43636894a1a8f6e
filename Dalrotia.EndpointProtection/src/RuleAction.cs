namespace Dalrotia.EndpointProtection
{
    /// <summary>
    /// Action of a firewall rule or an inspect answer; e.g. allow or block.
    /// </summary>
    public enum RuleAction
    {
    }
}
