namespace Dalrotia.EndpointProtection
{
    /// <summary>
    /// Action of a network anomaly rule.
    /// </summary>
    public enum IdsRuleAction
    {
    }
}
