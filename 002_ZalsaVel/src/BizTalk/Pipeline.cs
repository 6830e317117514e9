/*
 * Carries one pipeline's name, or "*" for every pipeline in the application, with the pipeline
 * tracking flags to clear and to set, as read from the options file.
 */
using System.Collections.Generic;
using Microsoft.BizTalk.ExplorerOM;

namespace ZalsaVel.BizTalk
{
    public class Pipeline
    {
        public string Name { get; set; }
        public List<PipelineTrackingTypes> AddOptions { get { return addOptions; } }
        public List<PipelineTrackingTypes> RemoveOptions { get { return removeOptions; } }
        private List<PipelineTrackingTypes> addOptions = new List<PipelineTrackingTypes>();
        private List<PipelineTrackingTypes> removeOptions = new List<PipelineTrackingTypes>();
    }
}
