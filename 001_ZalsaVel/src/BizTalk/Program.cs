/*
 * Exports BizTalk tracking settings to an indented UTF-8 XML file. Main reads the output path, the
 * connection switches and the name filters. It then opens the ExplorerOM catalog on the management
 * database and walks each application, writing every receive port, send port, orchestration and
 * pipeline that passes the filters. Each item gets a tracking element whose add children name its
 * enabled tracking flags. The WriteTrackingType overloads test one flag at a time through the
 * matching IsTrackingTypes overload. Start and end element calls must stay balanced, because every
 * level is closed by position, not by name.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.BizTalk.ExplorerOM;

namespace ZalsaVel.BizTalk
{
    class Program
    {
        // Export Tracking configuration from BizTalk Server
        static void Main(string[] args)
        {
            // options
            if (ZalsaVel.Utilities.CommandLineUtils.IsCommand(args, "/?", "-?", "/h", "-h"))
            {
                ShowHelp();
                return;
            }
            // The output path is the first argument not starting with - or /. Without one,
            // TrackingOptions.xml in the current directory is used.
            string trackingOptionsFile = ZalsaVel.Utilities.CommandLineUtils.GetDefault(args, Path.Combine(System.Environment.CurrentDirectory, "TrackingOptions.xml"));
            // The -srv: and -db: switches override the registry values from BizTalkUtils, which in
            // turn fall back to "." and "BizTalkMgmtDb".
            string sqlServer = ZalsaVel.Utilities.CommandLineUtils.GetCommand(args, BizTalkUtils.GetCurrentBizTalkSqlServer(), new string[] { "-srv:", "/srv:" });
            string sqlDb = ZalsaVel.Utilities.CommandLineUtils.GetCommand(args, BizTalkUtils.GetCurrentBizTalkMgmtDb(), new string[] { "-db:", "/db:" });
            // Each filter defaults to an empty string, which means no filtering. A non-empty value
            // must match exactly and case-sensitively below; for example, -a:MyApp keeps only the
            // application named MyApp.
            string app = ZalsaVel.Utilities.CommandLineUtils.GetCommand(args, "", new string[] { "/a:", "-a:" });
            string rp = ZalsaVel.Utilities.CommandLineUtils.GetCommand(args, "", new string[] { "/r:", "-r:" });
            string sp = ZalsaVel.Utilities.CommandLineUtils.GetCommand(args, "", new string[] { "/s:", "-s:" });
            string orch = ZalsaVel.Utilities.CommandLineUtils.GetCommand(args, "", new string[] { "/o:", "-o:" });
            string pipe = ZalsaVel.Utilities.CommandLineUtils.GetCommand(args, "", new string[] { "/p:", "-p:" });

            // The file is created, replacing any existing file of that name, before the catalog is
            // opened.
            FileStream fs = File.Create(trackingOptionsFile);
            using (XmlTextWriter wrt = new XmlTextWriter(fs, System.Text.Encoding.UTF8))
            {
                wrt.Formatting = System.Xml.Formatting.Indented;
                // The output is indented by five spaces per nesting level.
                wrt.Indentation = 5;
                wrt.IndentChar = ' ';

                wrt.WriteStartDocument();
                wrt.WriteStartElement("trackingOptions");


                using (BtsCatalogExplorer explorer = new BtsCatalogExplorer())
                {
                    // Integrated Security makes the catalog connect under the Windows identity
                    // running the tool.
                    explorer.ConnectionString = "SERVER=" + sqlServer + ";DATABASE=" + sqlDb + ";Integrated Security=SSPI";

                    foreach (Microsoft.BizTalk.ExplorerOM.Application application in explorer.Applications)
                    {
                        if (app.Length == 0 || app == application.Name)
                        {

                            wrt.WriteStartElement("application");
                            wrt.WriteAttributeString("name", application.Name);

                            // System applications skip ports and orchestrations, but their
                            // pipelines are still exported below. Their application element
                            // therefore holds only a pipelines list.
                            if (!application.IsSystem)
                            {

                                wrt.WriteStartElement("receivePorts");
                                foreach (ReceivePort receivePort in application.ReceivePorts)
                                {
                                    if (rp.Length == 0 || rp == receivePort.Name)
                                    {
                                        wrt.WriteStartElement("receivePort");
                                        wrt.WriteAttributeString("name", receivePort.Name);
                                        wrt.WriteStartElement("tracking");
                                        // An item with no tracking gets one add element with no
                                        // key, so untracked items still show an add entry.
                                        // Otherwise, the flag checks below write one keyed add for
                                        // each enabled flag.
                                        if (receivePort.Tracking == TrackingTypes.None)
                                        {
                                            wrt.WriteStartElement("add");
                                            wrt.WriteEndElement();
                                        }

                                        // Each call tests a single flag. For example, Tracking =
                                        // BeforeReceivePipeline | AfterSendPipeline writes two
                                        // adds, key="BeforeReceivePipeline" then
                                        // key="AfterSendPipeline", in the order of these calls.
                                        WriteTrackingType(wrt, receivePort.Tracking, TrackingTypes.BeforeReceivePipeline);
                                        WriteTrackingType(wrt, receivePort.Tracking, TrackingTypes.AfterReceivePipeline);
                                        WriteTrackingType(wrt, receivePort.Tracking, TrackingTypes.BeforeSendPipeline);
                                        WriteTrackingType(wrt, receivePort.Tracking, TrackingTypes.AfterSendPipeline);
                                        WriteTrackingType(wrt, receivePort.Tracking, TrackingTypes.TrackPropertiesBeforeReceivePipeline);
                                        WriteTrackingType(wrt, receivePort.Tracking, TrackingTypes.TrackPropertiesAfterReceivePipeline);
                                        WriteTrackingType(wrt, receivePort.Tracking, TrackingTypes.TrackPropertiesBeforeSendPipeline);
                                        WriteTrackingType(wrt, receivePort.Tracking, TrackingTypes.TrackPropertiesAfterSendPipeline);

                                        // Every exported item gets an empty remove element after
                                        // its adds.
                                        wrt.WriteStartElement("remove");
                                        wrt.WriteEndElement();

                                        // These two closes end tracking and then receivePort,
                                        // matching the two opens above.
                                        wrt.WriteEndElement();
                                        wrt.WriteEndElement();
                                    }
                                }
                                // The receivePorts element is closed here and is written even when
                                // no port passes the filter.
                                wrt.WriteEndElement();

                                wrt.WriteStartElement("sendPorts");
                                foreach (SendPort sendPort in application.SendPorts)
                                {
                                    if (sp.Length == 0 || sp == sendPort.Name)
                                    {
                                        wrt.WriteStartElement("sendPort");
                                        wrt.WriteAttributeString("name", sendPort.Name);
                                        wrt.WriteStartElement("tracking");
                                        if (sendPort.Tracking == TrackingTypes.None)
                                        {
                                            wrt.WriteStartElement("add");
                                            wrt.WriteEndElement();
                                        }

                                        // Send ports are tested against the same eight message
                                        // tracking flags as receive ports.
                                        WriteTrackingType(wrt, sendPort.Tracking, TrackingTypes.BeforeReceivePipeline);
                                        WriteTrackingType(wrt, sendPort.Tracking, TrackingTypes.AfterReceivePipeline);
                                        WriteTrackingType(wrt, sendPort.Tracking, TrackingTypes.BeforeSendPipeline);
                                        WriteTrackingType(wrt, sendPort.Tracking, TrackingTypes.AfterSendPipeline);
                                        WriteTrackingType(wrt, sendPort.Tracking, TrackingTypes.TrackPropertiesBeforeReceivePipeline);
                                        WriteTrackingType(wrt, sendPort.Tracking, TrackingTypes.TrackPropertiesAfterReceivePipeline);
                                        WriteTrackingType(wrt, sendPort.Tracking, TrackingTypes.TrackPropertiesBeforeSendPipeline);
                                        WriteTrackingType(wrt, sendPort.Tracking, TrackingTypes.TrackPropertiesAfterSendPipeline);

                                        wrt.WriteStartElement("remove");
                                        wrt.WriteEndElement();

                                        wrt.WriteEndElement();
                                        wrt.WriteEndElement();
                                    }
                                }
                                wrt.WriteEndElement();

                                wrt.WriteStartElement("orchestrations");
                                foreach (Microsoft.BizTalk.ExplorerOM.BtsOrchestration orchestration in application.Orchestrations)
                                {
                                    // Orchestrations are matched and named by FullName rather than
                                    // Name, so the -o: value must be the full name.
                                    if (orch.Length == 0 || orch == orchestration.FullName)
                                    {
                                        wrt.WriteStartElement("orchestration");
                                        wrt.WriteAttributeString("name", orchestration.FullName);
                                        wrt.WriteStartElement("tracking");
                                        if (orchestration.Tracking == OrchestrationTrackingTypes.None)
                                        {
                                            wrt.WriteStartElement("add");
                                            wrt.WriteEndElement();
                                        }

                                        // Orchestration tracking uses its own flag enum, so these
                                        // seven checks go through the OrchestrationTrackingTypes
                                        // overloads.
                                        WriteTrackingType(wrt, orchestration.Tracking, OrchestrationTrackingTypes.ServiceStartEnd);
                                        WriteTrackingType(wrt, orchestration.Tracking, OrchestrationTrackingTypes.MessageSendReceive);
                                        WriteTrackingType(wrt, orchestration.Tracking, OrchestrationTrackingTypes.OrchestrationEvents);
                                        WriteTrackingType(wrt, orchestration.Tracking, OrchestrationTrackingTypes.TrackPropertiesForIncomingMessages);
                                        WriteTrackingType(wrt, orchestration.Tracking, OrchestrationTrackingTypes.TrackPropertiesForOutgoingMessages);
                                        WriteTrackingType(wrt, orchestration.Tracking, OrchestrationTrackingTypes.InboundMessageBody);
                                        WriteTrackingType(wrt, orchestration.Tracking, OrchestrationTrackingTypes.OutboundMessageBody);

                                        wrt.WriteStartElement("remove");
                                        wrt.WriteEndElement();

                                        wrt.WriteEndElement();
                                        wrt.WriteEndElement();
                                    }
                                }
                                wrt.WriteEndElement();
                            }

                            // The pipeline list sits outside the system-application check, so it
                            // is written for every matching application.
                            wrt.WriteStartElement("pipelines");
                            foreach (Pipeline pipeline in application.Pipelines)
                            {
                                // Pipelines are also matched by FullName, so the -p: value must be
                                // the full name.
                                if (pipe.Length == 0 || pipe == pipeline.FullName)
                                {
                                    wrt.WriteStartElement("pipeline");
                                    wrt.WriteAttributeString("name", pipeline.FullName);
                                    wrt.WriteStartElement("tracking");
                                    if (pipeline.Tracking == PipelineTrackingTypes.None)
                                    {
                                        wrt.WriteStartElement("add");
                                        wrt.WriteEndElement();
                                    }

                                    // Pipeline tracking is tested against five
                                    // PipelineTrackingTypes flags.
                                    WriteTrackingType(wrt, pipeline.Tracking, PipelineTrackingTypes.ServiceStartEnd);
                                    WriteTrackingType(wrt, pipeline.Tracking, PipelineTrackingTypes.MessageSendReceive);
                                    WriteTrackingType(wrt, pipeline.Tracking, PipelineTrackingTypes.PipelineEvents);
                                    WriteTrackingType(wrt, pipeline.Tracking, PipelineTrackingTypes.InboundMessageBody);
                                    WriteTrackingType(wrt, pipeline.Tracking, PipelineTrackingTypes.OutboundMessageBody);

                                    wrt.WriteStartElement("remove");
                                    wrt.WriteEndElement();

                                    wrt.WriteEndElement();
                                    wrt.WriteEndElement();
                                }
                            }
                            wrt.WriteEndElement();

                            // This closes the application element opened for a matching
                            // application.
                            wrt.WriteEndElement();
                        }
                    }
                }


                // This closes trackingOptions. Flush pushes buffered XML into the file stream
                // before the writer is disposed and the stream is closed.
                wrt.WriteEndElement();
                wrt.WriteEndDocument();
                wrt.Flush();
            }
            fs.Close();

            Console.WriteLine("Done");
        }


        /// <summary>
        /// Writes an add element keyed by the flag's enum name when that flag is set in the port's
        /// tracking value, and nothing otherwise.
        /// </summary>
        private static void WriteTrackingType(XmlTextWriter wrt, TrackingTypes tracking, TrackingTypes compareTo)
        {
            if (IsTrackingTypes(tracking, compareTo))
            {
                wrt.WriteStartElement("add");
                wrt.WriteAttributeString("key", compareTo.ToString());
                wrt.WriteEndElement();
            }
        }

        /// <summary>
        /// Same as the TrackingTypes overload, but for orchestration flags.
        /// </summary>
        private static void WriteTrackingType(XmlTextWriter wrt, OrchestrationTrackingTypes tracking, OrchestrationTrackingTypes compareTo)
        {
            if (IsTrackingTypes(tracking, compareTo))
            {
                wrt.WriteStartElement("add");
                wrt.WriteAttributeString("key", compareTo.ToString());
                wrt.WriteEndElement();
            }
        }

        /// <summary>
        /// Same as the TrackingTypes overload, but for pipeline flags.
        /// </summary>
        private static void WriteTrackingType(XmlTextWriter wrt, PipelineTrackingTypes tracking, PipelineTrackingTypes compareTo)
        {
            if (IsTrackingTypes(tracking, compareTo))
            {
                wrt.WriteStartElement("add");
                wrt.WriteAttributeString("key", compareTo.ToString());
                wrt.WriteEndElement();
            }
        }

        /// <summary>
        /// Returns true only when every bit of compareTo is set in tracking. For example, tracking
        /// 0b0110 with compareTo 0b0010 gives 0b0010, a match, while compareTo 0b0001 gives 0, no
        /// match. A zero compareTo always matches, and the callers pass only named non-None flags
        /// here.
        /// </summary>
        private static bool IsTrackingTypes(TrackingTypes tracking, TrackingTypes compareTo)
        {
            return (tracking & compareTo) == compareTo;
        }

        private static bool IsTrackingTypes(OrchestrationTrackingTypes tracking, OrchestrationTrackingTypes compareTo)
        {
            return (tracking & compareTo) == compareTo;
        }

        private static bool IsTrackingTypes(PipelineTrackingTypes tracking, PipelineTrackingTypes compareTo)
        {
            return (tracking & compareTo) == compareTo;
        }

        /// <summary>
        /// Prints usage. The parser accepts every switch with either a - or / prefix and in any
        /// letter case.
        /// </summary>
        private static void ShowHelp()
        {
            Console.WriteLine("Usage: BTSGetTrackingOptions.exe <TrackingOptionsFile> [-srv:server] [-db:MgmtDb] [-a:app] [-r:receivePort] [/s:sendPort] [-o:orchestration] [-p:pipeline]");
            Console.WriteLine(" where");
            Console.WriteLine("   TrackingOptionsFile : xml file to export tracking options to");
            Console.WriteLine("   srv : Sql server");
            Console.WriteLine("   db  : Management database e.g. BizTalkMgmtDb");
            Console.WriteLine("   a   : Application name");
            Console.WriteLine("   r   : Receive port name");
            Console.WriteLine("   s   : Send port name");
            Console.WriteLine("   o   : Orchestration name");
            Console.WriteLine("   p   : Pipeline name");
        }
    }

}
