using Gemini.Shared;
using System.Collections.Generic;

namespace Gemini.Shared
{
    /// <summary>
    /// Interface for reference serializers.
    /// </summary>
    public interface IReferenceSerializer
    {
        /// <summary>
        /// Initialize the reference serializer.
        /// </summary>
        void Init();

        /// <summary>
        /// Get the top five most recent references.
        /// </summary>
        /// <param name="testMethod">The test method for which you need references.</param>
        /// <param name="engineIndex">The engine index that reference is for.</param>
        /// <returns>A list of OLTSReferenceData.</returns>
        IList<OltsReferenceData> RetrieveReferenceData(Models.Constants.TestMethod testMethod, int engineIndex);

        /// <summary>
        /// Get the last saved reference data.
        /// </summary>
        /// <returns>the last OLTSReferenceData</returns>
        OltsReferenceData[] RetrieveLastSavedReferenceData();

        /// <summary>
        /// Save the newest reference.
        /// </summary>
        /// <param name="newReferenceData">The reference data.</param>
        /// <param name="engineIndex">The engine index of the reference.</param>
        /// <returns>True or false if save succeeded.</returns>
        bool SaveReference(OltsReferenceData newReferenceData, int engineIndex);

        /// <summary>
        /// Clear the serializer archive.
        /// </summary>
        void ClearArchive();
    }
}
