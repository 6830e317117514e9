/*
 * Runs the built BTSGetTrackingOptions through Programs in a fresh folder, gives it group files in
 * the XML format BtsCatalogExplorer loads, and checks the options file it writes. Exported turns
 * each exported element's tracking block into one comma-joined string, so a single assertion
 * checks which flags appear, in what order, and how often the element occurs. Together the tests
 * pin down the help text, the default group and output file, flag ordering, what a system
 * application exports, and exact-name filters.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace BizTalkTrackingOptions.Tests
{
    public class GetTrackingOptionsTests
    {
        /// <summary>The tracking block of each exported element with that name, e.g. "addBeforeReceivePipeline,remove".</summary>
        static string[] Exported(XDocument export, string element, string name)
        {
            // Yields one string per matching element, so the one-item arrays also check that the
            // element was exported exactly once; an entry with no key attribute adds nothing after
            // its element name, so a keyless remove reads as "remove".
            return export.Descendants(element).Where(e => (string)e.Attribute("name") == name)
                .Select(e => string.Join(",", e.Element("tracking").Elements().Select(a => a.Name.LocalName + (string)a.Attribute("key"))))
                .ToArray();
        }

        [Fact]
        public void HelpPrintsUsageAndWritesNoFile()
        {
            string folder = Programs.NewFolder();

            string output = Programs.Run("BTSGetTrackingOptions", folder, "/?");

            Assert.Contains("Usage: BTSGetTrackingOptions.exe", output);
            // The folder starts empty, so any entry here would be a file written despite the help
            // switch.
            Assert.Empty(Directory.GetFileSystemEntries(folder));
        }

        [Fact]
        public void ExportWithNoArgumentsWritesTrackingOptionsInCurrentFolder()
        {
            string folder = Programs.NewFolder();
            // No -srv or -db is passed below, so the test expects the group to be read from
            // BizTalkMgmtDb.xml in the working folder, which Programs.Run sets to this folder.
            Programs.WriteGroup(Path.Combine(folder, "BizTalkMgmtDb.xml"),
                "<application name='Sys' isSystem='true'>" +
                "  <receivePort name='SysIn' isTwoWay='false' tracking='BeforeReceivePipeline' />" +
                "  <pipeline fullName='Sys.Pipe' tracking='MessageSendReceive' />" +
                "</application>" +
                "<application name='App' isSystem='false'>" +
                "  <receivePort name='In' isTwoWay='true' tracking='TrackPropertiesAfterSendPipeline, BeforeReceivePipeline' />" +
                "  <sendPort name='Out' isTwoWay='false' tracking='None' />" +
                "  <orchestration fullName='App.Orch' tracking='OutboundMessageBody, ServiceStartEnd' />" +
                "  <pipeline fullName='App.Pipe' tracking='None' />" +
                "  <pipeline fullName='App.OutPipe' tracking='OutboundMessageBody' />" +
                "</application>");

            Programs.Run("BTSGetTrackingOptions", folder);

            // With no output argument the export goes to TrackingOptions.xml in the working
            // folder.
            XDocument export = XDocument.Load(Path.Combine(folder, "TrackingOptions.xml"));
            XElement system = export.Root.Elements("application").Single(a => (string)a.Attribute("name") == "Sys");
            // Sys is a system application: only its pipelines are exported, and its receive port
            // SysIn is left out.
            Assert.Equal(new[] { "pipelines" }, system.Elements().Select(e => e.Name.LocalName));
            Assert.Equal(new[] { "addMessageSendReceive,remove" }, Exported(export, "pipeline", "Sys.Pipe"));
            // The stored attribute lists TrackPropertiesAfterSendPipeline (128) first, yet
            // BeforeReceivePipeline (1) comes first in the export, so keys follow ascending flag
            // value and not stored order; every block ends with a keyless remove.
            Assert.Equal(new[] { "addBeforeReceivePipeline,addTrackPropertiesAfterSendPipeline,remove" }, Exported(export, "receivePort", "In"));
            // A tracking of None gives one keyless add and no flag names.
            Assert.Equal(new[] { "add,remove" }, Exported(export, "sendPort", "Out"));
            // The same ordering holds for orchestrations: ServiceStartEnd (1) comes before
            // OutboundMessageBody (64).
            Assert.Equal(new[] { "addServiceStartEnd,addOutboundMessageBody,remove" }, Exported(export, "orchestration", "App.Orch"));
            Assert.Equal(new[] { "add,remove" }, Exported(export, "pipeline", "App.Pipe"));
            Assert.Equal(new[] { "addOutboundMessageBody,remove" }, Exported(export, "pipeline", "App.OutPipe"));
        }

        [Fact]
        public void FiltersMatchExactNamesInTheGroupThatSrvAndDbChoose()
        {
            string folder = Programs.NewFolder();
            Programs.WriteGroup(Path.Combine(folder, "grp", "Mgmt.xml"),
                "<application name='A' isSystem='false'>" +
                "  <receivePort name='In' isTwoWay='false' tracking='None' />" +
                "  <receivePort name='in' isTwoWay='false' tracking='None' />" +
                "  <sendPort name='Out' isTwoWay='false' tracking='None' />" +
                "  <sendPort name='Out2' isTwoWay='false' tracking='None' />" +
                "  <orchestration fullName='A.Orch' tracking='None' />" +
                "  <orchestration fullName='Orch' tracking='None' />" +
                "  <pipeline fullName='A.Pipe' tracking='None' />" +
                "  <pipeline fullName='Pipe' tracking='None' />" +
                "</application>" +
                "<application name='B' isSystem='false'>" +
                "  <receivePort name='In' isTwoWay='false' tracking='None' />" +
                "</application>");

            // -srv:grp and -db:Mgmt pick grp/Mgmt.xml under the working folder, and each filter
            // names one artifact of its kind.
            Programs.Run("BTSGetTrackingOptions", folder, "ports.xml", "-srv:grp", "-db:Mgmt", "-r:In", "-s:Out", "-o:A.Orch", "-p:A.Pipe");
            Programs.Run("BTSGetTrackingOptions", folder, "app.xml", "-srv:grp", "-db:Mgmt", "-a:B");

            XDocument ports = XDocument.Load(Path.Combine(folder, "ports.xml"));
            // Only exact, case-sensitive matches are kept, so 'in', 'Out2' and the short names
            // 'Orch' and 'Pipe' are dropped. The trailing In is application B's port, so the -r
            // filter applies in both applications. Exported orchestrations and pipelines carry
            // their full name in a name attribute.
            Assert.Equal(new[] { "In", "Out", "A.Orch", "A.Pipe", "In" },
                ports.Descendants().Where(e => e.Name != "application").Select(e => (string)e.Attribute("name")).Where(n => n != null));
            XDocument app = XDocument.Load(Path.Combine(folder, "app.xml"));
            // -a:B limits the export to that one application.
            Assert.Equal(new[] { "B" }, app.Root.Elements("application").Select(a => (string)a.Attribute("name")));
        }
    }
}
