/*
 * Carries one send port's name, or "*" for all, with the port tracking flags to clear and then
 * set, as read from the options file.
 */
using System.Collections.Generic;
using Microsoft.BizTalk.ExplorerOM;

namespace ZalsaVel.BizTalk
{
    public class SendPort
    {
        public string Name { get; set; }
        public List<TrackingTypes> AddOptions { get { return addOptions; } }
        public List<TrackingTypes> RemoveOptions { get { return removeOptions; } }
        private List<TrackingTypes> addOptions = new List<TrackingTypes>();
        private List<TrackingTypes> removeOptions = new List<TrackingTypes>();
    }
}
