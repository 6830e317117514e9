/*
 * Parses the XML options file into Application objects, each holding entries for receive ports,
 * send ports, orchestrations and pipelines with flags to add and remove. The constructor loads the
 * whole document and reads every trackingOptions/application element; ReadApplication then reads
 * the four child collections through one reader per artifact kind. Each reader turns tracking/add
 * and tracking/remove elements into enum values by matching the key attribute, ignoring case,
 * against the names in its list of available flags, and key="*" stands for the whole list.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Microsoft.BizTalk.ExplorerOM;

namespace ZalsaVel.BizTalk
{
    public class TrackingOptions
    {
        public List<Application> Applications { get { return applications; } }

        /// <summary>
        /// Flags a receive port entry may name; the list holds the send-pipeline flags too, and on
        /// one-way ports Program decides which of them are applied.
        /// </summary>
        TrackingTypes[] availableReceiveTrackingTypes = new TrackingTypes[]{  
            TrackingTypes.BeforeReceivePipeline
            , TrackingTypes.AfterReceivePipeline
            , TrackingTypes.BeforeSendPipeline
            , TrackingTypes.AfterSendPipeline
			, TrackingTypes.TrackPropertiesBeforeReceivePipeline
			, TrackingTypes.TrackPropertiesAfterReceivePipeline
			, TrackingTypes.TrackPropertiesBeforeSendPipeline
			, TrackingTypes.TrackPropertiesAfterSendPipeline};
        /// <summary>
        /// Same eight flags as the receive list; Program filters them for one-way send ports.
        /// </summary>
        TrackingTypes[] availableSendTrackingTypes = new TrackingTypes[]{  
            TrackingTypes.BeforeReceivePipeline
            , TrackingTypes.AfterReceivePipeline
            , TrackingTypes.BeforeSendPipeline
            , TrackingTypes.AfterSendPipeline
			, TrackingTypes.TrackPropertiesBeforeReceivePipeline
			, TrackingTypes.TrackPropertiesAfterReceivePipeline
			, TrackingTypes.TrackPropertiesBeforeSendPipeline
			, TrackingTypes.TrackPropertiesAfterSendPipeline};
        /// <summary>
        /// The seven orchestration flags reachable through a key or through "*".
        /// </summary>
        OrchestrationTrackingTypes[] availableOrchestrationTrackingTypes = new OrchestrationTrackingTypes[]{  
            OrchestrationTrackingTypes.ServiceStartEnd,
			OrchestrationTrackingTypes.MessageSendReceive,
			OrchestrationTrackingTypes.InboundMessageBody,
			OrchestrationTrackingTypes.OutboundMessageBody,
			OrchestrationTrackingTypes.OrchestrationEvents,
			OrchestrationTrackingTypes.TrackPropertiesForIncomingMessages,
			OrchestrationTrackingTypes.TrackPropertiesForOutgoingMessages};
        /// <summary>
        /// Only these four pipeline flags can be named or selected by "*"; a key naming any other
        /// PipelineTrackingTypes value is ignored.
        /// </summary>
        PipelineTrackingTypes[] availablePipelineTrackingTypes = new PipelineTrackingTypes[]{  
            PipelineTrackingTypes.ServiceStartEnd,
			PipelineTrackingTypes.MessageSendReceive,
			PipelineTrackingTypes.InboundMessageBody,
			PipelineTrackingTypes.OutboundMessageBody};


        /// <summary>
        /// Filled by the constructor in file order, which is the order in which Program applies the
        /// entries.
        /// </summary>
        List<Application> applications = new List<Application>();

        public TrackingOptions(string trackingOptionsFilePath)
        {
            // The whole file is loaded at once; a malformed document throws out of the
            // constructor, outside Main's per-application error handling.
            XmlDocument doc = new XmlDocument();
            doc.Load(trackingOptionsFilePath);
            // The path is relative to the document node, so the root element must be
            // trackingOptions; application elements anywhere else are not read.
            foreach (XmlNode applicationNode in doc.SelectNodes("trackingOptions/application"))
            {
                applications.Add(ReadApplication(applicationNode));
            }
        }

        Application ReadApplication(XmlNode appNode)
        {
            Application application = new Application();
            // The name attribute is required: GetNamedItem returns null when it is absent, and
            // reading Value then throws.
            application.Name = appNode.Attributes.GetNamedItem("name").Value;
            // Each collection wrapper is optional; a missing one leaves that list empty and
            // Program does nothing for that kind.
            foreach (XmlNode receivePortNode in appNode.SelectNodes("receivePorts/receivePort"))
            {
                application.ReceivePorts.Add(ReadReceivePort(receivePortNode));
            }

            foreach (XmlNode sendPortNode in appNode.SelectNodes("sendPorts/sendPort"))
            {
                application.SendPorts.Add(ReadSendPort(sendPortNode));
            }

            foreach (XmlNode orchestrationNode in appNode.SelectNodes("orchestrations/orchestration"))
            {
                application.Orchestrations.Add(ReadOrchestration(orchestrationNode));
            }

            foreach (XmlNode pipelineNode in appNode.SelectNodes("pipelines/pipeline"))
            {
                application.Pipelines.Add(ReadPipeline(pipelineNode));
            }

            return application;
        }

        ReceivePort ReadReceivePort(XmlNode receivePortNode)
        {
            ReceivePort receivePort = new ReceivePort();
            receivePort.Name = receivePortNode.Attributes.GetNamedItem("name").Value;
            // An add element with key="*" selects the full list and every other add element is
            // then ignored; the remove side below is decided separately, so "*" on one side does
            // not affect the other.
            if (receivePortNode.SelectSingleNode("tracking/add[@key='*']") != null)
            {
                foreach (TrackingTypes trackingType in availableReceiveTrackingTypes)
                {
                    receivePort.AddOptions.Add(trackingType);
                }
            }
            else
            {
                // Each add element is compared against every available flag, so its key yields at
                // most one match and an unknown key yields none. Repeated keys add the same flag
                // twice, which is harmless because Program ORs it in.
                foreach (XmlNode addNode in receivePortNode.SelectNodes("tracking/add"))
                {
                    foreach (TrackingTypes trackingType in availableReceiveTrackingTypes)
                    {
                        AddTrackingTypes(receivePort.AddOptions, addNode, trackingType);
                    }
                }
            }

            // Remove with "*" lists every flag; Program clears only those currently set.
            if (receivePortNode.SelectSingleNode("tracking/remove[@key='*']") != null)
            {
                foreach (TrackingTypes trackingType in availableReceiveTrackingTypes)
                {
                    receivePort.RemoveOptions.Add(trackingType);
                }
            }
            else
            {
                // A repeated remove key lists the flag twice; Program's set-check skips the second
                // clear, so the flag stays off.
                foreach (XmlNode removeNode in receivePortNode.SelectNodes("tracking/remove"))
                {
                    foreach (TrackingTypes trackingType in availableReceiveTrackingTypes)
                    {
                        AddTrackingTypes(receivePort.RemoveOptions, removeNode, trackingType);
                    }
                }
            }
            return receivePort;
        }

        /// <summary>
        /// Mirrors ReadReceivePort with the send list; since both lists hold the same flags, the
        /// two readers yield the same values for the same XML.
        /// </summary>
        SendPort ReadSendPort(XmlNode sendPortNode)
        {
            SendPort sendPort = new SendPort();
            sendPort.Name = sendPortNode.Attributes.GetNamedItem("name").Value;
            if (sendPortNode.SelectSingleNode("tracking/add[@key='*']") != null)
            {
                foreach (TrackingTypes trackingType in availableSendTrackingTypes)
                {
                    sendPort.AddOptions.Add(trackingType);
                }
            }
            else
            {
                foreach (XmlNode addNode in sendPortNode.SelectNodes("tracking/add"))
                {
                    foreach (TrackingTypes trackingType in availableSendTrackingTypes)
                    {
                        AddTrackingTypes(sendPort.AddOptions, addNode, trackingType);
                    }
                }
            }

            if (sendPortNode.SelectSingleNode("tracking/remove[@key='*']") != null)
            {
                foreach (TrackingTypes trackingType in availableSendTrackingTypes)
                {
                    sendPort.RemoveOptions.Add(trackingType);
                }
            }
            else
            {
                foreach (XmlNode removeNode in sendPortNode.SelectNodes("tracking/remove"))
                {
                    foreach (TrackingTypes trackingType in availableSendTrackingTypes)
                    {
                        AddTrackingTypes(sendPort.RemoveOptions, removeNode, trackingType);
                    }
                }
            }
            return sendPort;
        }

        /// <summary>
        /// Same add and remove rules, using the orchestration flag list and its overload of
        /// AddTrackingTypes.
        /// </summary>
        Orchestration ReadOrchestration(XmlNode orchestrationNode)
        {
            Orchestration orchestration = new Orchestration();
            orchestration.Name = orchestrationNode.Attributes.GetNamedItem("name").Value;
            if (orchestrationNode.SelectSingleNode("tracking/add[@key='*']") != null)
            {
                foreach (OrchestrationTrackingTypes orchestrationTrackingType in availableOrchestrationTrackingTypes)
                {
                    orchestration.AddOptions.Add(orchestrationTrackingType);
                }
            }
            else
            {
                foreach (XmlNode addNode in orchestrationNode.SelectNodes("tracking/add"))
                {
                    foreach (OrchestrationTrackingTypes orchestrationTrackingType in availableOrchestrationTrackingTypes)
                    {
                        AddTrackingTypes(orchestration.AddOptions, addNode, orchestrationTrackingType);
                    }
                }
            }

            if (orchestrationNode.SelectSingleNode("tracking/remove[@key='*']") != null)
            {
                foreach (OrchestrationTrackingTypes orchestrationTrackingType in availableOrchestrationTrackingTypes)
                {
                    orchestration.RemoveOptions.Add(orchestrationTrackingType);
                }
            }
            else
            {
                foreach (XmlNode removeNode in orchestrationNode.SelectNodes("tracking/remove"))
                {
                    foreach (OrchestrationTrackingTypes orchestrationTrackingType in availableOrchestrationTrackingTypes)
                    {
                        AddTrackingTypes(orchestration.RemoveOptions, removeNode, orchestrationTrackingType);
                    }
                }
            }
            return orchestration;
        }


        /// <summary>
        /// Same add and remove rules, restricted to the pipeline flag list.
        /// </summary>
        Pipeline ReadPipeline(XmlNode pipelineNode)
        {
            Pipeline pipeline = new Pipeline();
            pipeline.Name = pipelineNode.Attributes.GetNamedItem("name").Value;
            if (pipelineNode.SelectSingleNode("tracking/add[@key='*']") != null)
            {
                foreach (PipelineTrackingTypes pipelineTrackingType in availablePipelineTrackingTypes)
                {
                    pipeline.AddOptions.Add(pipelineTrackingType);
                }
            }
            else
            {
                foreach (XmlNode addNode in pipelineNode.SelectNodes("tracking/add"))
                {
                    foreach (PipelineTrackingTypes pipelineTrackingType in availablePipelineTrackingTypes)
                    {
                        AddTrackingTypes(pipeline.AddOptions, addNode, pipelineTrackingType);
                    }
                }
            }

            if (pipelineNode.SelectSingleNode("tracking/remove[@key='*']") != null)
            {
                foreach (PipelineTrackingTypes pipelineTrackingType in availablePipelineTrackingTypes)
                {
                    pipeline.RemoveOptions.Add(pipelineTrackingType);
                }
            }
            else
            {
                foreach (XmlNode removeNode in pipelineNode.SelectNodes("tracking/remove"))
                {
                    foreach (PipelineTrackingTypes pipelineTrackingType in availablePipelineTrackingTypes)
                    {
                        AddTrackingTypes(pipeline.RemoveOptions, removeNode, pipelineTrackingType);
                    }
                }
            }
            return pipeline;
        }

        /// <summary>
        /// Adds the flag when the element's key attribute equals the enum name ignoring case.
        /// Example: key="afterreceivepipeline" and TrackingTypes.AfterReceivePipeline both lower to
        /// the same text, so the flag is added; an element without a key adds nothing.
        /// </summary>
        private void AddTrackingTypes(List<TrackingTypes> list, XmlNode optionNode, TrackingTypes trackingType)
        {
            if (optionNode.Attributes.GetNamedItem("key") != null &&
                optionNode.Attributes.GetNamedItem("key").Value.ToLower() == trackingType.ToString().ToLower())
            {
                list.Add(trackingType);
            }
        }

        /// <summary>
        /// Orchestration variant of the same case-insensitive name match.
        /// </summary>
        private void AddTrackingTypes(List<OrchestrationTrackingTypes> list, XmlNode optionNode, OrchestrationTrackingTypes orchestrationTrackingType)
        {
            if (optionNode.Attributes.GetNamedItem("key") != null &&
                optionNode.Attributes.GetNamedItem("key").Value.ToLower() == orchestrationTrackingType.ToString().ToLower())
            {
                list.Add(orchestrationTrackingType);
            }
        }

        /// <summary>
        /// Pipeline variant of the same match.
        /// </summary>
        private void AddTrackingTypes(List<PipelineTrackingTypes> list, XmlNode optionNode, PipelineTrackingTypes pipelineTrackingType)
        {
            if (optionNode.Attributes.GetNamedItem("key") != null &&
                optionNode.Attributes.GetNamedItem("key").Value.ToLower() == pipelineTrackingType.ToString().ToLower())
            {
                list.Add(pipelineTrackingType);
            }
        }

    }
}
