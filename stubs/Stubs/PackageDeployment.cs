// Stand-in for Windows.Management.Deployment and Windows.ApplicationModel (the OS's app package
// deployment): only what the custom action calls. A registration takes its identity from the
// package's AppxManifest.xml and its installed location from the external location it is given; the
// registrations are kept in a file, so that a later process (the uninstall) finds them.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.ApplicationModel;

namespace Windows.Management.Deployment
{
    public class AddPackageOptions
    {
        public Uri ExternalLocationUri { get; set; }
    }

    public class DeploymentResult
    {
        public string ErrorText { get; internal set; }

        public Exception ExtendedErrorCode { get; internal set; }
    }

    public class PackageManager
    {
        private static readonly string RegistrationsFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PackageDeployment", "packages.txt");

        private static readonly object FileLock = new object();

        /// <summary>
        /// The registered packages; one user here, whatever the SID.
        /// </summary>
        public IEnumerable<Package> FindPackagesForUser(string userSecurityId)
        {
            return ReadRegistrations();
        }

        /// <summary>
        /// Registers the package; a package of the same name is replaced. Fails (on await) when the
        /// package has no readable manifest identity.
        /// </summary>
        public Task<DeploymentResult> AddPackageByUriAsync(Uri packageUri, AddPackageOptions options)
        {
            return Task.Run(() =>
            {
                XElement identity;
                // Unlike the OS, which rejects an unsigned package, this stub checks no signature
                // and reads only the manifest.
                using (var archive = ZipFile.OpenRead(packageUri.LocalPath))
                using (var manifest = (archive.GetEntry("AppxManifest.xml")
                                       ?? throw new InvalidOperationException("The package has no AppxManifest.xml")).Open())
                {
                    identity = XDocument.Load(manifest).Descendants().FirstOrDefault(e => e.Name.LocalName == "Identity")
                               ?? throw new InvalidOperationException("The package manifest has no Identity");
                }

                var package = new Package((string)identity.Attribute("Name"), (string)identity.Attribute("Publisher"),
                    (string)identity.Attribute("Version"), options.ExternalLocationUri.LocalPath);
                lock (FileLock)
                {
                    // Any version replaces the registered one here, whereas the OS refuses a
                    // downgrade unless told to force it.
                    WriteRegistrations(ReadRegistrations().Where(p => p.Id.Name != package.Id.Name).Concat(new[] { package }));
                }

                return new DeploymentResult();
            });
        }

        public Task<DeploymentResult> RemovePackageAsync(string packageFullName)
        {
            return Task.Run(() =>
            {
                lock (FileLock)
                {
                    var packages = ReadRegistrations();
                    if (packages.All(p => p.Id.FullName != packageFullName))
                    {
                        // A missing package completes normally here with only ErrorText set,
                        // whereas the OS operation fails, so awaiting it throws.
                        return new DeploymentResult { ErrorText = "Package not found: " + packageFullName };
                    }

                    WriteRegistrations(packages.Where(p => p.Id.FullName != packageFullName));
                    return new DeploymentResult();
                }
            });
        }

        private static List<Package> ReadRegistrations()
        {
            if (!File.Exists(RegistrationsFile))
            {
                return new List<Package>();
            }

            return File.ReadAllLines(RegistrationsFile).Select(line => line.Split('\t'))
                .Select(f => new Package(f[0], f[1], f[2], f[3])).ToList();
        }

        private static void WriteRegistrations(IEnumerable<Package> packages)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(RegistrationsFile));
            File.WriteAllLines(RegistrationsFile, packages.Select(p =>
                string.Join("\t", p.Id.Name, p.Id.Publisher, p.Id.Version, p.InstalledLocation.Path)));
        }
    }
}

namespace Windows.ApplicationModel
{
    public class Package
    {
        internal Package(string name, string publisher, string version, string installedLocation)
        {
            Id = new PackageId(name, publisher, version);
            InstalledLocation = new Windows.Storage.StorageFolder(installedLocation);
        }

        public PackageId Id { get; }

        public Windows.Storage.StorageFolder InstalledLocation { get; }
    }

    public class PackageId
    {
        internal PackageId(string name, string publisher, string version)
        {
            Name = name;
            Publisher = publisher;
            Version = version;
            // The publisher id: the first bytes of the publisher's hash, as the family name carries it.
            using (var sha = SHA256.Create())
            {
                // These 12 hex digits differ from the OS's publisher id for the same publisher,
                // which is 13 base32 characters.
                var publisherId = string.Concat(sha.ComputeHash(Encoding.Unicode.GetBytes(publisher ?? string.Empty))
                    .Take(6).Select(b => b.ToString("x2")));
                FamilyName = name + "_" + publisherId;
                // The architecture is always neutral and the resource id empty, whatever the
                // manifest says, unlike the OS's full name.
                FullName = name + "_" + version + "_neutral__" + publisherId;
            }
        }

        public string Name { get; }

        internal string Publisher { get; }

        internal string Version { get; }

        public string FamilyName { get; }

        public string FullName { get; }
    }
}

namespace Windows.Storage
{
    public class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
