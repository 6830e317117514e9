/*
 * Carries one orchestration's name, or "*" for all of them, with the tracking flags to switch off
 * and on; Program clears the remove flags before setting the add flags.
 */
using System.Collections.Generic;
using Microsoft.BizTalk.ExplorerOM;

namespace ZalsaVel.BizTalk
{
    public class Orchestration
    {
        public string Name { get; set; }
        public List<OrchestrationTrackingTypes> AddOptions { get { return addOptions; } }
        public List<OrchestrationTrackingTypes> RemoveOptions { get { return removeOptions; } }
        private List<OrchestrationTrackingTypes> addOptions = new List<OrchestrationTrackingTypes>();
        private List<OrchestrationTrackingTypes> removeOptions = new List<OrchestrationTrackingTypes>();
    }
}
