/*
 * Ties a stored reference to a project, a fiber group and a fiber number. It starts with an empty
 * ReferenceData, so Data is non-null until reassigned.
 */
namespace Gemini.Models
{
    public class Reference
    {
        public long _Id { get; set; }
        public string ProjectUid { get; set; }
        public string FiberGroupUid { get; set; }
        public long Fiber { get; set; }
        public long LastUpdated { get; set; }

        public ReferenceData Data { get; set; }

        public Reference()
        {
            this.Data = new ReferenceData();
        }
    }
}
