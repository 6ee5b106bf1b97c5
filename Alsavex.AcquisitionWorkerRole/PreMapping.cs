/*
 * Collects every candidate stream across all files and a per-file summary, gathered before
 * selection; both lists start empty.
 */
using System.Collections.Generic;

namespace Alsavex.AcquisitionWorkerRole
{
    internal class PreMapping
    {
        internal PreMapping()
        {
            StreamMappings = new List<Mapping>();
            FileMappings = new List<FileMapping>();
        }

        public List<Mapping> StreamMappings { get; set; }
        public List<FileMapping> FileMappings { get; set; }
    }
}
