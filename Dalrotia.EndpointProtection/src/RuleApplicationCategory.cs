namespace Dalrotia.EndpointProtection
{
    /// <summary>
    /// Application category of a firewall rule.
    /// </summary>
    public enum RuleApplicationCategory
    {
    }
}
