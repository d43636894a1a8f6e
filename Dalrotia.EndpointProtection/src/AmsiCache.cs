using System.Runtime.Serialization;

namespace Dalrotia.EndpointProtection
{
    /// <summary>
    /// Struct to set AMSI Cache.
    /// </summary>
    [DataContract]
    public struct AmsiCache
    {
        /// <summary>
        /// Maximum size in bytes that is allowed to be stored inside the cache. (0 = unlimited).
        /// </summary>
        [DataMember(Name = "cacheMaxSize")]
        public ulong CacheMaxSize { get; set; }

        /// <summary>
        /// TTL of the cache in seconds.
        /// </summary>
        [DataMember(Name = "cacheTtl")]
        public ulong CacheTtl { get; set; }

        /// <summary>
        /// Whether or not infected marked inputs should be cached.
        /// </summary>
        [DataMember(Name = "cacheInfected")]
        public bool CacheInfected { get; set; }

        /// <summary>
        /// Whether or not admin blocked inputs should be cached.
        /// </summary>
        [DataMember(Name = "cacheAdminBlocked")]
        public bool CacheAdminBlocked { get; set; }

        /// <summary>
        /// Will ignore requests directly if they are equal to at least one of the filter flags.
        /// </summary>
        [DataMember(Name = "filtersEnabled")]
        public bool FiltersEnabled { get; set; }
    }
}
