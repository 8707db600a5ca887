/*
 * Declares how a device keeps reference data for each engine index: set, merge, read, clear, and
 * check for presence, in general or for one test method.
 */
using System.Collections.Generic;

namespace Gemini.Shared
{
    public interface IReferencedDevice
    {
        void ClearReferenceData(int engineIndex);

        void SetReferenceData(OltsReferenceData reference, int engineIndex);

        void MergeOrSetReferenceData(OltsReferenceData reference, int engineIndex);

        IList<OltsReferenceData> GetReferenceData(int engineIndex);

        bool HasReferenceData(int engineIndex);

        bool HasReferenceData(int engineIndex, Models.Constants.TestMethod tm);

        void ClearReferences(bool clearArchive);
    }
}
