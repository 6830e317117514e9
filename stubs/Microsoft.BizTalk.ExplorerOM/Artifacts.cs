// Stand-in for BizTalk Server's management object model (Microsoft.BizTalk.ExplorerOM): each
// artifact reads and writes its element of the group file that BtsCatalogExplorer holds in memory.
using System;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.BizTalk.ExplorerOM
{
    public class Application
    {
        private readonly XElement element;

        internal Application(XElement element)
        {
            this.element = element;
        }

        public string Name { get { return (string)element.Attribute("name"); } }
        public bool IsSystem { get { return (bool)element.Attribute("isSystem"); } }

        public NamedCollection<ReceivePort> ReceivePorts
        {
            get { return new NamedCollection<ReceivePort>(element.Elements("receivePort").Select(e => new ReceivePort(e)), p => p.Name); }
        }

        public NamedCollection<SendPort> SendPorts
        {
            get { return new NamedCollection<SendPort>(element.Elements("sendPort").Select(e => new SendPort(e)), p => p.Name); }
        }

        public NamedCollection<BtsOrchestration> Orchestrations
        {
            get { return new NamedCollection<BtsOrchestration>(element.Elements("orchestration").Select(e => new BtsOrchestration(e)), o => o.FullName); }
        }

        public NamedCollection<Pipeline> Pipelines
        {
            get { return new NamedCollection<Pipeline>(element.Elements("pipeline").Select(e => new Pipeline(e)), p => p.FullName); }
        }
    }

    /// <summary>
    /// An element whose tracking attribute holds the flag names as the enum's ToString writes them.
    /// </summary>
    public abstract class TrackedArtifact<T> where T : struct, Enum
    {
        protected readonly XElement element;

        internal TrackedArtifact(XElement element)
        {
            this.element = element;
        }

        public T Tracking
        {
            get { return Enum.Parse<T>((string)element.Attribute("tracking")); }
            set { element.SetAttributeValue("tracking", value.ToString()); }
        }
    }

    public class ReceivePort : TrackedArtifact<TrackingTypes>
    {
        internal ReceivePort(XElement element) : base(element) { }

        public string Name { get { return (string)element.Attribute("name"); } }
        public bool IsTwoWay { get { return (bool)element.Attribute("isTwoWay"); } }
    }

    public class SendPort : TrackedArtifact<TrackingTypes>
    {
        internal SendPort(XElement element) : base(element) { }

        public string Name { get { return (string)element.Attribute("name"); } }
        public bool IsTwoWay { get { return (bool)element.Attribute("isTwoWay"); } }
    }

    public class BtsOrchestration : TrackedArtifact<OrchestrationTrackingTypes>
    {
        internal BtsOrchestration(XElement element) : base(element) { }

        public string FullName { get { return (string)element.Attribute("fullName"); } }
    }

    public class Pipeline : TrackedArtifact<PipelineTrackingTypes>
    {
        internal Pipeline(XElement element) : base(element) { }

        public string FullName { get { return (string)element.Attribute("fullName"); } }
    }

    [Flags]
    public enum TrackingTypes
    {
        None = 0,
        BeforeReceivePipeline = 1,
        AfterReceivePipeline = 2,
        BeforeSendPipeline = 4,
        AfterSendPipeline = 8,
        TrackPropertiesBeforeReceivePipeline = 16,
        TrackPropertiesAfterReceivePipeline = 32,
        TrackPropertiesBeforeSendPipeline = 64,
        TrackPropertiesAfterSendPipeline = 128
    }

    [Flags]
    public enum OrchestrationTrackingTypes
    {
        None = 0,
        ServiceStartEnd = 1,
        MessageSendReceive = 2,
        OrchestrationEvents = 4,
        TrackPropertiesForIncomingMessages = 8,
        TrackPropertiesForOutgoingMessages = 16,
        InboundMessageBody = 32,
        OutboundMessageBody = 64
    }

    [Flags]
    public enum PipelineTrackingTypes
    {
        None = 0,
        ServiceStartEnd = 1,
        MessageSendReceive = 2,
        PipelineEvents = 4,
        InboundMessageBody = 8,
        OutboundMessageBody = 16
    }
}
