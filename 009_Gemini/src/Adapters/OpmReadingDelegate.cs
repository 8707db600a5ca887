/*
 * Function type that derives a numeric reading from one OPM test data record.
 */
using Gemini.Olts;

namespace Gemini.Adapters
{
    public delegate double OpmReadingDelegate(OPMTestData data);
}
