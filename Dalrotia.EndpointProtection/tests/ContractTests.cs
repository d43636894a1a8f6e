/*
 * Checks the Json.NET wire contract of the library's structs. Members are read and written under
 * camel-case wire names rather than their C# names. Process paths lose a long-path prefix when
 * read but are written as they are, as LongPathPrefixConverter does. Each test reads literal JSON
 * or writes a built object and asserts on single members, so a renamed wire name or a converter
 * added or removed fails an assertion.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Dalrotia.EndpointProtection.Tests
{
    public class ContractTests
    {
        [Fact]
        public void ReadsAlertFromWireJsonWithoutLongPathPrefix()
        {
            // Verbatim text with JSON escapes: processPath decodes to
            // \\?\C:\Windows\powershell.exe on the wire.
            var alert = JsonConvert.DeserializeObject<AmsiAlert>(
                @"{""amsiResult"":32768,""remediateResult"":2,""malwareNames"":[""PS/Gen""],""processPid"":42,
                   ""processPath"":""\\\\?\\C:\\Windows\\powershell.exe"",""dataFile"":""C:\\x.ps1"",""triggerInfo"":""block""}");

            Assert.Equal(32768UL, alert.amsiResult);
            // AmsiRemediateResult has no named members, so the raw number 2 is compared through a
            // cast.
            Assert.Equal(2, (int)alert.remediateResult);
            Assert.Equal(new[] { "PS/Gen" }, alert.malwareNames);
            Assert.Equal(42U, alert.processPid);
            // The \\?\ prefix is cut off, leaving C:\Windows\powershell.exe.
            Assert.Equal(@"C:\Windows\powershell.exe", alert.processPath);
            // A path without a prefix comes back unchanged.
            Assert.Equal(@"C:\x.ps1", alert.dataFile);
            // The wire name triggerInfo fills the member TriggerInfo, so names differ from members
            // in more than case.
            Assert.Equal("block", alert.TriggerInfo);
        }

        [Fact]
        public void WritesSettingsUnderDataMemberNames()
        {
            // Parsing the written text into a JObject lets the test look keys up by their wire
            // names.
            var json = JObject.Parse(JsonConvert.SerializeObject(new ArchivesSettings
            {
                IsArchiveScanEnabled = true,
                ArchiveMaxSize = 1024,
                ArchiveMaxRecursion = 3
            }));

            Assert.True((bool)json["scanArchives"]);
            Assert.Equal(1024UL, (ulong)json["archiveMaxSize"]);
            Assert.Equal(3U, (uint)json["archiveMaxRecursion"]);
            // The C# name must not be written; the flag appears only as scanArchives.
            Assert.Null(json["IsArchiveScanEnabled"]);
            // Three members not set here are still written, so adding or dropping a member of the
            // contract changes this count.
            Assert.Equal(6, json.Count);
        }

        [Fact]
        public void ConverterTakesOffOnlyTheLongPathPrefix()
        {
            // JObject escapes the backslashes, so the converter receives the path exactly as
            // given.
            TlsHandshakeInfo Read(string path) =>
                JsonConvert.DeserializeObject<TlsHandshakeInfo>(new JObject { ["processPath"] = path }.ToString());

            // UNC form: \\?\UNC\server\share\x.exe becomes "\\" + server\share\x.exe.
            Assert.Equal(@"\\server\share\x.exe", Read(@"\\?\UNC\server\share\x.exe").ProcessPath);
            Assert.Equal(@"D:\tools\x.exe", Read(@"D:\tools\x.exe").ProcessPath);
            // A JSON null reaches ReadJson as a null reader value and stays null.
            Assert.Null(Read(null).ProcessPath);
            // Writing keeps the prefix: the expected text is the JSON escaping of \\?\C:\x.exe.
            Assert.Contains(@"""processPath"":""\\\\?\\C:\\x.exe""",
                JsonConvert.SerializeObject(new TlsHandshakeInfo { ProcessPath = @"\\?\C:\x.exe" }));
        }
    }
}
