/*
 * Values the remote unit reports to its progress listener: channel, fiber number, fiber count and
 * names.
 */
namespace Gemini.Olts
{
    public class MpoProgressParameters
    {
        public int Channel { get; set; }
        public int Fiber { get; set; }
        public int FiberCount { get; set; }
        public string ProjectName { get; set; }
        public string FiberGroupName { get; set; }
    }
}
