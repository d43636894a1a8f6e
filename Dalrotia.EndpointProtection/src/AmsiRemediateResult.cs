namespace Dalrotia.EndpointProtection
{
    /// <summary>
    /// Remediation result of a scanned AMSI buffer.
    /// </summary>
    public enum AmsiRemediateResult
    {
    }
}
