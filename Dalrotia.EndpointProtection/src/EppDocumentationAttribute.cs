using System;

namespace Dalrotia.EndpointProtection
{
    /// <summary>
    /// Can be used to document Interfaces or Methods
    /// </summary>
    // ReSharper disable once ClassNeverInstantiated.Global
    [AttributeUsage(
        AttributeTargets.Method |
        AttributeTargets.Interface |
        AttributeTargets.Event |
        AttributeTargets.Property)]
    internal class EppDocumentationAttribute : Attribute
    {
        /// <summary>
        /// The documentation
        /// </summary>
        public string Documentation { get; set; }
    }
}
