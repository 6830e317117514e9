/*
 * Applies tracking settings from an XML options file to a BizTalk group through the ExplorerOM
 * catalog. Main parses the arguments and loads the file into TrackingOptions. For each application
 * entry it resolves "*" or a named application, then walks that application's receive ports, send
 * ports, orchestrations and pipelines the same way. For every matched artifact the remove flags
 * are cleared first and the add flags set second, so a flag in both lists ends up on. All edits
 * accumulate in one catalog object and are written by a single SaveChanges after the loop.
 */
using System;
using ZalsaVel.Utilities;
using Microsoft.BizTalk.ExplorerOM;
using System.IO;

namespace ZalsaVel.BizTalk
{
    class Program
    {
        static void Main(string[] args)
        {
            // No arguments, or any help switch anywhere in the list, prints usage and stops before
            // any connection is made.
            if (args.Length == 0 || CommandLineUtils.IsCommand(args, new string[] { "/?", "-?", "/h", "-h" }))
            {
                ShowHelp();
                return;
            }

            // The first argument not starting with "/" or "-" is the options file path; with none
            // given, the empty default makes the existence check below fail.
            string trackingOptionsFilePath = CommandLineUtils.GetDefault(args, "");
            // Server and database come from -s: or /s: and -d: or /d:, falling back to the
            // registry lookups in BizTalkUtils.
            string sqlServer = CommandLineUtils.GetCommand(args, BizTalkUtils.GetCurrentBizTalkSqlServer(), new string[] { "-s:", "/s:" });
            string database = CommandLineUtils.GetCommand(args, BizTalkUtils.GetCurrentBizTalkMgmtDb(), new string[] { "-d:", "/d:" });

            // check if file exists
            if (trackingOptionsFilePath.Length != 0 && File.Exists(trackingOptionsFilePath))
            {
                TrackingOptions trackingOptions = new TrackingOptions(trackingOptionsFilePath);
                using (BtsCatalogExplorer catalog = new BtsCatalogExplorer())
                {
                    // Windows integrated authentication is used; no user name or password is taken
                    // from the arguments.
                    catalog.ConnectionString = "SERVER=" + sqlServer + ";DATABASE=" + database + ";Integrated Security=SSPI";
                    Console.WriteLine("Setting tracking options for");

                    // Set app specific tracking options
                    foreach (Application application in trackingOptions.Applications)
                    {
                        // A failure in one application entry is printed and the loop moves on;
                        // edits already made to the catalog before the throw are not undone and
                        // are saved with the rest.
                        try
                        {
                            SetApplicationsTrackingTypes(catalog, application);
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }
                    // One save commits the edits of every application entry together.
                    catalog.SaveChanges();
                }
            }
            else
            {
                // Covers both an empty path and a path that does not exist.
                Console.WriteLine("Invalid input file specified!");
            }
        }



        /// <summary>
        /// An entry named "*" is applied to every application in the group; any other name must
        /// exist, otherwise the throw is caught by Main's per-application handler.
        /// </summary>
        private static void SetApplicationsTrackingTypes(BtsCatalogExplorer catalog, Application application)
        {
            if (application.Name == "*")
            {
                foreach (Microsoft.BizTalk.ExplorerOM.Application btsApplication in catalog.Applications)
                {
                    SetApplicationTrackingTypes(btsApplication, application);
                }
            }
            else
            {
                if (catalog.Applications[application.Name] == null)
                {
                    throw new Exception("Application " + application.Name + " does not exist in BizTalk group ");
                }
                SetApplicationTrackingTypes(catalog.Applications[application.Name], application);
            }
        }

        /// <summary>
        /// Prints the application name and a heading before each section, so an error message
        /// printed by Main follows the section it came from.
        /// </summary>
        private static void SetApplicationTrackingTypes(Microsoft.BizTalk.ExplorerOM.Application btsApplication, Application application)
        {
            // System applications only get pipeline settings; their port and orchestration entries
            // in the options file are ignored.
            if (btsApplication.IsSystem)
            {
                Console.WriteLine("  Application: " + btsApplication.Name);
                Console.WriteLine("     This is a 'System' Application. Only pipelines options can be set.");

                Console.WriteLine("    Pipelines");
                SetPipelinesTrackingTypes(btsApplication, application);                
            }
            else
            {
                Console.WriteLine("  Application: " + btsApplication.Name);
                Console.WriteLine("    Receive ports");
                SetReceivePortsTrackingTypes(btsApplication, application);

                Console.WriteLine("    Send ports");
                SetSendPortsTrackingTypes(btsApplication, application);

                Console.WriteLine("    Orchestrations");
                SetOrchestrationsTrackingTypes(btsApplication, application);

                Console.WriteLine("    Pipelines");
                SetPipelinesTrackingTypes(btsApplication, application);
            }
            Console.WriteLine();
        }

        /// <summary>
        /// Each receive port entry fans out over all ports of the application when named "*" or
        /// targets one port; an unknown name throws and skips the remaining entries of this
        /// application, including its send ports, orchestrations and pipelines.
        /// </summary>
        private static void SetReceivePortsTrackingTypes(Microsoft.BizTalk.ExplorerOM.Application btsApplication, Application application)
        {
            foreach (ReceivePort receivePort in application.ReceivePorts)
            {
                if (receivePort.Name == "*")
                {
                    foreach (Microsoft.BizTalk.ExplorerOM.ReceivePort btsReceivePort in btsApplication.ReceivePorts)
                    {
                        SetReceivePortTrackingTypes(btsReceivePort, receivePort);
                    }
                }
                else
                {
                    if (btsApplication.ReceivePorts[receivePort.Name] == null)
                    {
                        throw new Exception("Receive port " + receivePort.Name + " does not exist in application " + application.Name);
                    }
                    SetReceivePortTrackingTypes(btsApplication.ReceivePorts[receivePort.Name], receivePort);
                }
            }
        }

        private static void SetReceivePortTrackingTypes(Microsoft.BizTalk.ExplorerOM.ReceivePort btsReceivePort, ReceivePort receivePort)
        {
            // A flag is cleared with XOR only when it is fully set, because XOR on an unset flag
            // would turn it on. Example: Tracking is BeforeReceivePipeline | AfterReceivePipeline
            // and AfterReceivePipeline is removed: the check passes and XOR leaves
            // BeforeReceivePipeline; removing it a second time fails the check and changes
            // nothing.
            foreach (TrackingTypes removeTrackingType in receivePort.RemoveOptions)
            {
                if (IsTrackingTypes(btsReceivePort.Tracking, removeTrackingType))
                {
                    btsReceivePort.Tracking = btsReceivePort.Tracking ^ removeTrackingType;
                }
            }

            foreach (TrackingTypes addTrackingType in receivePort.AddOptions)
            {
                // check if tracking type is relevant for port type
                if (btsReceivePort.IsTwoWay || (!btsReceivePort.IsTwoWay && 
                    (IsTrackingTypes(TrackingTypes.AfterReceivePipeline, addTrackingType) ||
                    IsTrackingTypes(TrackingTypes.BeforeReceivePipeline, addTrackingType) ||
                    IsTrackingTypes(TrackingTypes.TrackPropertiesAfterReceivePipeline, addTrackingType) ||
                    IsTrackingTypes(TrackingTypes.TrackPropertiesBeforeReceivePipeline, addTrackingType))))
                {
                    // Two-way ports accept every flag; a one-way receive port only gets the four
                    // receive-pipeline flags, so an added send-pipeline flag is silently dropped.
                    // Each test asks whether the added value's bits lie within that one named
                    // flag.
                    btsReceivePort.Tracking = btsReceivePort.Tracking | addTrackingType;
                }
            }
        }
        /// <summary>
        /// Same "*" or named lookup as for receive ports, with an unknown send port throwing out to
        /// Main.
        /// </summary>
        private static void SetSendPortsTrackingTypes(Microsoft.BizTalk.ExplorerOM.Application btsApplication, Application application)
        {
            foreach (SendPort sendPort in application.SendPorts)
            {
                if (sendPort.Name == "*")
                {
                    foreach (Microsoft.BizTalk.ExplorerOM.SendPort btsSendPort in btsApplication.SendPorts)
                    {
                        SetSendPortTrackingTypes(btsSendPort, sendPort);
                    }
                }
                else
                {
                    if (btsApplication.SendPorts[sendPort.Name] == null)
                    {
                        throw new Exception("Send port " + sendPort.Name + " does not exist in application " + application.Name);
                    }
                    SetSendPortTrackingTypes(btsApplication.SendPorts[sendPort.Name], sendPort);
                }
            }
        }

        private static void SetSendPortTrackingTypes(Microsoft.BizTalk.ExplorerOM.SendPort btsSendPort, SendPort sendPort)
        {
            foreach (TrackingTypes removeTrackingType in sendPort.RemoveOptions)
            {
                if (IsTrackingTypes(btsSendPort.Tracking, removeTrackingType))
                {
                    btsSendPort.Tracking = btsSendPort.Tracking ^ removeTrackingType;
                }
            }
            foreach (TrackingTypes addTrackingType in sendPort.AddOptions)
            {
                // check if tracking type is relevant for port type
                if (btsSendPort.IsTwoWay || (!btsSendPort.IsTwoWay && (
                    IsTrackingTypes(TrackingTypes.AfterSendPipeline, addTrackingType) ||
                    IsTrackingTypes(TrackingTypes.BeforeSendPipeline, addTrackingType) ||
                    IsTrackingTypes(TrackingTypes.TrackPropertiesAfterSendPipeline, addTrackingType) ||
                    IsTrackingTypes(TrackingTypes.TrackPropertiesBeforeSendPipeline, addTrackingType))))
                {
                    // One-way send ports only receive the four send-pipeline flags; two-way ports
                    // receive all of them.
                    btsSendPort.Tracking = btsSendPort.Tracking | addTrackingType;
                }
            }
        }
        
        /// <summary>
        /// An unknown orchestration name throws and abandons the pipelines section for this
        /// application.
        /// </summary>
        private static void SetOrchestrationsTrackingTypes(Microsoft.BizTalk.ExplorerOM.Application btsApplication, Application application)
        {
            foreach (Orchestration orchestration in application.Orchestrations)
            {
                if (orchestration.Name == "*")
                {
                    foreach (BtsOrchestration btsOrchestration in btsApplication.Orchestrations)
                    {
                        SetOrchestrationTrackingTypes(btsOrchestration, orchestration);
                    }
                }
                else
                {
                    if (btsApplication.Orchestrations[orchestration.Name] == null)
                    {
                        throw new Exception("Orchestration " + orchestration.Name + " does not exist in application " + application.Name);
                    }
                    SetOrchestrationTrackingTypes(btsApplication.Orchestrations[orchestration.Name], orchestration);
                }
            }
        }

        private static void SetOrchestrationTrackingTypes(BtsOrchestration btsOrchestration, Orchestration orchestration)
        {
            // Clears each listed flag that is currently fully set, then ORs in every add flag
            // without any port-direction filter.
            for (int i = orchestration.RemoveOptions.Count - 1; i >= 0; i--)
            {
                if (IsTrackingTypes(btsOrchestration.Tracking, orchestration.RemoveOptions[i]))
                {
                    btsOrchestration.Tracking = btsOrchestration.Tracking ^ orchestration.RemoveOptions[i];
                }
            }
            foreach (OrchestrationTrackingTypes addTrackingType in orchestration.AddOptions)
            {
                btsOrchestration.Tracking = btsOrchestration.Tracking | addTrackingType;
            }
        }

        /// <summary>
        /// Also runs for system applications, where it is the only section applied.
        /// </summary>
        private static void SetPipelinesTrackingTypes(Microsoft.BizTalk.ExplorerOM.Application btsApplication, Application application)
        {
            foreach (Pipeline pipeline in application.Pipelines)
            {
                if (pipeline.Name == "*")
                {
                    foreach (Microsoft.BizTalk.ExplorerOM.Pipeline btsPipeline in btsApplication.Pipelines)
                    {
                        SetPipelineTrackingTypes(btsPipeline, pipeline);
                    }
                }
                else
                {
                    if (btsApplication.Pipelines[pipeline.Name] == null)
                    {
                        throw new Exception("Pipeline " + pipeline.Name + " does not exist in application " + application.Name);
                    }
                    SetPipelineTrackingTypes(btsApplication.Pipelines[pipeline.Name], pipeline);
                }
            }
        }

        private static void SetPipelineTrackingTypes(Microsoft.BizTalk.ExplorerOM.Pipeline btsPipeline, Pipeline pipeline)
        {
            // Same clear-then-set order as for orchestrations, using pipeline tracking flags.
            for (int i = pipeline.RemoveOptions.Count - 1; i >= 0; i--)
            {
                if (IsTrackingTypes(btsPipeline.Tracking, pipeline.RemoveOptions[i]))
                {
                    btsPipeline.Tracking = btsPipeline.Tracking ^ pipeline.RemoveOptions[i];
                }
            }
            foreach (PipelineTrackingTypes addTrackingType in pipeline.AddOptions)
            {
                btsPipeline.Tracking = btsPipeline.Tracking | addTrackingType;
            }
        }


        private static void ShowHelp()
        {
            // The options file is taken from the first argument that is not a switch.
            Console.WriteLine("Usage: BTSSetTrackingOptions.exe <TrackingOptionsFile> [-s:server] [-d:database]");
            Console.WriteLine(" where");
            Console.WriteLine("   TrackingOptionsFile : xml file containing tracking options");
            Console.WriteLine("   -s : Sql server");
            Console.WriteLine("   -d : Management database e.g. BizTalkMgmtDb");
        }

        /// <summary>
        /// True when every bit of compareTo is present in tracking; a compareTo with no bits always
        /// yields true. The three overloads differ only in the flag enum they accept.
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



    }
}
