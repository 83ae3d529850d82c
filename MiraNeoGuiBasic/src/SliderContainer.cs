using System.Collections.Generic;

namespace MiraNeoGuiBasic
{
    /// <summary>
    /// Everything one slider draws: the lines, the runners and their labels, rebuilt by each
    /// Recompute.
    /// </summary>
    public class SliderContainer
    {
        public List<LineObject> Lines { get; set; }
        public List<LabelObject> Labels { get; set; }
        public List<RunnerObject> Runners { get; set; }
    }
}
