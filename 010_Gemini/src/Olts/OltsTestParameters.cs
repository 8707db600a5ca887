using System.Collections.Generic;

namespace Gemini.Olts
{
    /// <summary>
    /// Inputs describing one OLTS test; the reference dictionaries are looked up by keys built in
    /// GeminiReferenceUtility, so their keys must follow that format.
    /// </summary>
    public class OltsTestParameters
    {
        /// <summary>
        /// Marks a non-MPO test; parsers then use the plain reference keys instead of the MPO keys
        /// that include polarity and channel.
        /// </summary>
        public const int NO_CHANNEL = -1;

        public OltsTestParameters()
        {
            // Defaults to NO_CHANNEL so an unset channel selects the non-MPO reference keys.
            Channel = -1;
        }

        /// <summary>
        /// Whether or not References be applied to this test.
        /// </summary>
        public bool ApplyReferences { get; set; }

        /// <summary>
        /// The OLTS Engine that would be executed to get the results of this test.
        /// </summary>
        public OLTSEngine Engine { get; set; }

        /// <summary>
        /// Represents the test type is going to be executed.
        /// </summary>
        public TestTypes TestType { get; set; }

        /// <summary>
        /// Represents the direction of the EOTS test
        /// </summary>
        public TestDirections Direction { get; set; }

        /// <summary>
        /// Represnts the type OPM cards has installed.
        /// </summary>
        public OPMType OpmType { get; set; }

        /// <summary>
        /// List of index of refractions. Must be at least 1.
        /// </summary>
        public IList<double> Iors { get; set; }

        /// <summary>
        /// List of wavelengths. Must be at least 1.
        /// </summary>
        public IList<int> Wavelengths { get; set; }

        /// <summary>
        /// The power loss references cached on the OLTS (default reference or auto-zero reference).
        /// </summary>
        public Dictionary<string, PowerTestData> LossReferences { get; set; }

        /// <summary>
        /// The length reference cached on the OLTS (aka a jumper measurement).
        /// </summary>
        public Dictionary<string, LengthTestData> LengthReferences { get; set; }

        /// <summary>
        /// The Min Orl reference cached on the OLTS.
        /// </summary>
        public Dictionary<string, ORLTestData> MinOrlReferences { get; set; }

        /// <summary>
        /// The Max Orl reference cached on the OLTS.
        /// </summary>
        public Dictionary<string, ORLTestData> MaxOrlReferences { get; set; }

        /// <summary>
        /// The name of the project that is being tested (can be left blank if not used)
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        /// The name of the fiber group that is being tested (can be left blank if not used)
        /// </summary>
        public string FiberGroupName { get; set; }

        /// <summary>
        /// The optic channel that is being tested (or NO_CHANNEL)
        /// </summary>
        public int Channel { get; set; }

        /// <summary>
        /// The polarity of the optic being tested (Method, MethodA, MethodB, B8)
        /// </summary>
        public MPOPolarity Polarity { get; set; }

        /// <summary>
        /// Not read by the parser or reference code shown here.
        /// </summary>
        public int FiberCount { get; set; }

    }
}
