using System.Runtime.Serialization;

namespace Dalrotia.EndpointProtection
{
    /// <summary>
    /// Struct to set archives settings. See <see cref="IEppService.SetArchivesSettings"/>.
    /// </summary>
    [DataContract]
    public struct ArchivesSettings
    {
        /// <summary>
        /// Whether or not to scan dalrotia supported archive formats.
        /// </summary>
        [DataMember(Name = "scanArchives")]
        public bool IsArchiveScanEnabled { get; set; }

        /// <summary>
        /// The max item size that should be decompressed (in bytes).
        /// </summary>
        [DataMember(Name = "archiveMaxSize")]
        public ulong ArchiveMaxSize { get; set; }

        /// <summary>
        /// The max total item size that should be decompressed per archive (in bytes).
        /// </summary>
        [DataMember(Name = "archiveTotalMaxSize")]
        public ulong ArchiveTotalMaxSize { get; set; }

        /// <summary>
        /// The max level of recursion for archives.
        /// </summary>
        [DataMember(Name = "archiveMaxRecursion")]
        public uint ArchiveMaxRecursion { get; set; }

        /// <summary>
        /// The max ratio (size before compression / size after compression) allowed.
        /// </summary>
        [DataMember(Name = "archiveMaxRatio")]
        public uint ArchiveMaxRatio { get; set; }

        /// <summary>
        /// The total maximal item count per archive.
        /// </summary>
        [DataMember(Name = "archiveMaxCount")]
        public ulong ArchiveMaxCount { get; set; }
    }
}
