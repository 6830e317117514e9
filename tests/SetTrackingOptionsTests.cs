/*
 * Runs the built BTSSetTrackingOptions through Programs against group files in the XML format
 * BtsCatalogExplorer loads, then reads back the tracking attributes it saved with
 * Programs.GroupTracking. Those attributes hold the enum's ToString output, so expected values
 * list flag names in ascending value order joined by ", ". The tests cover the usage text,
 * wildcard names and keys, case-insensitive keys, one-way and system-application rules, the
 * messages for a missing file or unknown names, the -s and -d switches, and a round trip through
 * an export from BTSGetTrackingOptions.
 */
using System.IO;
using Xunit;

namespace BizTalkTrackingOptions.Tests
{
    public class SetTrackingOptionsTests
    {
        [Fact]
        public void NoArgumentsPrintsUsage()
        {
            // The options file is required: with no arguments the program prints its usage.
            string output = Programs.Run("BTSSetTrackingOptions", Programs.NewFolder());

            Assert.Contains("Usage: BTSSetTrackingOptions.exe", output);
        }

        [Fact]
        public void OptionsFileSetsFlagsOnTheDefaultGroup()
        {
            string folder = Programs.NewFolder();
            // No -s or -d is passed below, so the test expects this default group file in the
            // working folder to be the one changed.
            string group = Path.Combine(folder, "BizTalkMgmtDb.xml");
            Programs.WriteGroup(group,
                "<application name='App' isSystem='false'>" +
                "  <receivePort name='OneWayIn' isTwoWay='false' tracking='AfterReceivePipeline, TrackPropertiesAfterReceivePipeline' />" +
                "  <receivePort name='TwoWayIn' isTwoWay='true' tracking='None' />" +
                "  <sendPort name='OneWayOut' isTwoWay='false' tracking='None' />" +
                "  <orchestration fullName='App.Orch' tracking='ServiceStartEnd, MessageSendReceive' />" +
                "  <pipeline fullName='App.Pipe' tracking='None' />" +
                "</application>");
            // Name '*' reaches every artifact of its kind in the application, key '*' reaches
            // every flag, and 'aftersendpipeline' checks that keys are matched regardless of case.
            File.WriteAllText(Path.Combine(folder, "options.xml"),
                "<trackingOptions><application name='App'>" +
                "  <receivePorts><receivePort name='*'><tracking>" +
                "    <add key='BeforeReceivePipeline' /><add key='aftersendpipeline' /><remove key='AfterReceivePipeline' />" +
                "  </tracking></receivePort></receivePorts>" +
                "  <sendPorts><sendPort name='OneWayOut'><tracking><add key='*' /></tracking></sendPort></sendPorts>" +
                "  <orchestrations><orchestration name='App.Orch'><tracking>" +
                "    <remove key='*' /><add key='InboundMessageBody' />" +
                "  </tracking></orchestration></orchestrations>" +
                "  <pipelines><pipeline name='*'><tracking><add key='ServiceStartEnd' /></tracking></pipeline></pipelines>" +
                "</application></trackingOptions>");

            Programs.Run("BTSSetTrackingOptions", folder, "options.xml");

            // OneWayIn starts at 2 + 32, gains BeforeReceivePipeline (1) and loses
            // AfterReceivePipeline (2), giving 1 + 32. AfterSendPipeline is not set because the
            // port is one-way.
            Assert.Equal("BeforeReceivePipeline, TrackPropertiesAfterReceivePipeline", Programs.GroupTracking(group, "OneWayIn"));
            // TwoWayIn goes from None to 1 + 8, so the lower-case key was accepted and send-side
            // flags do apply to a two-way receive port.
            Assert.Equal("BeforeReceivePipeline, AfterSendPipeline", Programs.GroupTracking(group, "TwoWayIn"));
            // Key '*' on a one-way send port sets only the send-side flags 4, 8, 64 and 128, and
            // none of the receive-side ones.
            Assert.Equal("BeforeSendPipeline, AfterSendPipeline, TrackPropertiesBeforeSendPipeline, TrackPropertiesAfterSendPipeline",
                Programs.GroupTracking(group, "OneWayOut"));
            // Removing '*' clears ServiceStartEnd and MessageSendReceive but does not undo the add
            // that follows it.
            Assert.Equal("InboundMessageBody", Programs.GroupTracking(group, "App.Orch"));
            // Pipeline name '*' reaches App.Pipe, which goes from None to ServiceStartEnd.
            Assert.Equal("ServiceStartEnd", Programs.GroupTracking(group, "App.Pipe"));
        }

        [Fact]
        public void MissingOptionsFileIsReportedAndGroupIsLeftAlone()
        {
            string folder = Programs.NewFolder();
            string group = Path.Combine(folder, "BizTalkMgmtDb.xml");
            Programs.WriteGroup(group, "<application name='App' isSystem='false' />");

            string output = Programs.Run("BTSSetTrackingOptions", folder, "missing.xml");

            Assert.Contains("Invalid input file specified!", output);
            // The raw text is compared because XDocument.Save would rewrite it with an XML
            // declaration and double quotes, so equal text shows the group was never saved.
            Assert.Equal("<group><application name='App' isSystem='false' /></group>", File.ReadAllText(group));
        }

        [Fact]
        public void UnknownNamesAreReportedWhileTheRestIsSavedToTheGroupThatSAndDChoose()
        {
            string folder = Programs.NewFolder();
            // The -s:grp and -d:Mgmt switches below pick this file; this program takes -s and -d
            // where BTSGetTrackingOptions takes -srv and -db.
            string group = Path.Combine(folder, "grp", "Mgmt.xml");
            Programs.WriteGroup(group,
                "<application name='App' isSystem='false'>" +
                "  <receivePort name='In' isTwoWay='true' tracking='None' />" +
                "</application>" +
                "<application name='Sys' isSystem='true'>" +
                "  <receivePort name='SysIn' isTwoWay='true' tracking='None' />" +
                "  <pipeline fullName='Sys.Pipe' tracking='None' />" +
                "</application>");
            File.WriteAllText(Path.Combine(folder, "options.xml"),
                "<trackingOptions>" +
                "<application name='Missing' />" +
                "<application name='App'><receivePorts>" +
                "  <receivePort name='In'><tracking><add key='BeforeReceivePipeline' /></tracking></receivePort>" +
                "  <receivePort name='Nope'><tracking><add key='BeforeReceivePipeline' /></tracking></receivePort>" +
                "</receivePorts></application>" +
                "<application name='Sys'>" +
                "  <receivePorts><receivePort name='SysIn'><tracking><add key='*' /></tracking></receivePort></receivePorts>" +
                "  <pipelines><pipeline name='Sys.Pipe'><tracking><add key='PipelineEvents' /><add key='InboundMessageBody' /></tracking></pipeline></pipelines>" +
                "</application></trackingOptions>");

            string output = Programs.Run("BTSSetTrackingOptions", folder, "options.xml", "-s:grp", "-d:Mgmt");

            // An unknown application or port is reported and skipped, while the other entries are
            // still applied and saved.
            Assert.Contains("Application Missing does not exist in BizTalk group", output);
            Assert.Contains("Receive port Nope does not exist in application App", output);
            Assert.Equal("BeforeReceivePipeline", Programs.GroupTracking(group, "In"));
            // SysIn belongs to a system application and stays None despite key '*', while that
            // application's pipeline is still changed.
            Assert.Equal("None", Programs.GroupTracking(group, "SysIn"));
            // Only InboundMessageBody ends up set on Sys.Pipe, so the PipelineEvents key is not
            // applied.
            Assert.Equal("InboundMessageBody", Programs.GroupTracking(group, "Sys.Pipe"));
        }

        [Fact]
        public void ExportedFileSetsTheSameFlagsOnAnotherGroup()
        {
            string folder = Programs.NewFolder();
            // One template serves both groups; {0} to {2} take the tracking of In, Out and
            // App.Orch.
            string ports = "<receivePort name='In' isTwoWay='true' tracking='{0}' />" +
                "<sendPort name='Out' isTwoWay='false' tracking='{1}' />" +
                "<orchestration fullName='App.Orch' tracking='{2}' />";
            Programs.WriteGroup(Path.Combine(folder, "source", "BizTalkMgmtDb.xml"),
                "<application name='App' isSystem='false'>" +
                string.Format(ports, "BeforeReceivePipeline, AfterSendPipeline", "TrackPropertiesBeforeSendPipeline", "OrchestrationEvents, InboundMessageBody") +
                "</application>");
            // Every artifact in the target starts at None, so matching values below can only come
            // from the export.
            string target = Path.Combine(folder, "target", "BizTalkMgmtDb.xml");
            Programs.WriteGroup(target, "<application name='App' isSystem='false'>" + string.Format(ports, "None", "None", "None") + "</application>");

            // With -srv:source and no -db, the export reads source/BizTalkMgmtDb.xml and writes
            // export.xml in the working folder, where the set run reads it.
            Programs.Run("BTSGetTrackingOptions", folder, "export.xml", "-srv:source");
            Programs.Run("BTSSetTrackingOptions", folder, "export.xml", "-s:target");

            // Each value equals the source's, so the export carries every flag, and the keyless
            // remove that ends each exported block changes nothing.
            Assert.Equal("BeforeReceivePipeline, AfterSendPipeline", Programs.GroupTracking(target, "In"));
            Assert.Equal("TrackPropertiesBeforeSendPipeline", Programs.GroupTracking(target, "Out"));
            Assert.Equal("OrchestrationEvents, InboundMessageBody", Programs.GroupTracking(target, "App.Orch"));
        }
    }
}
