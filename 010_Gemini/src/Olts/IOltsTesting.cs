/*
 * Single-call zero-reference measurement that reports loss and length references together through
 * one callback.
 */
using System.Collections.Generic;

namespace Gemini.Olts
{
    public interface IOltsTesting
    {
        void MeasureZeroReference(OLTSEngine engine, TestDirections testDirections, IList<double> iors, IList<int> wavelengths, OPMType opmType,
                             OnTwoReferencesReceived<PowerTestData, LengthTestData> onRefsReceived,
                             OnErrorListener exceptionCallback);
    }
}
