/*
 * Holds one application's parsed tracking settings: a name, which may be "*" for every
 * application, and four lists of entries that TrackingOptions fills and Program applies to the
 * group.
 */
using System.Collections.Generic;

namespace ZalsaVel.BizTalk
{
    public class Application
    {
        public string Name { get; set; }
        public List<ReceivePort> ReceivePorts { get { return receivePorts; } }
        public List<SendPort> SendPorts { get { return sendPorts; } }
        public List<Orchestration> Orchestrations { get { return orchestrations; } }
        public List<Pipeline> Pipelines { get { return pipelines; } }

        List<ReceivePort> receivePorts = new List<ReceivePort>();
        List<SendPort> sendPorts = new List<SendPort>();
        List<Orchestration> orchestrations = new List<Orchestration>();
        List<Pipeline> pipelines = new List<Pipeline>();


    }
}
