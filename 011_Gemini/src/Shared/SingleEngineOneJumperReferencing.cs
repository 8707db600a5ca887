/*
 * Holds double values for three steps in each direction, main to remote and remote to main, plus a
 * final result per direction and an integer wavelength; it contains no logic.
 */
namespace Gemini.Shared
{
    public class SingleEngineOneJumperReferencing
    {
        public double StepOneMainToRemote { get; set; }
        public double StepTwoMainToRemote { get; set; }
        public double StepThreeMainToRemote { get; set; }

        public double StepOneRemoteToMain { get; set; }
        public double StepTwoRemoteToMain { get; set; }
        public double StepThreeRemoteToMain { get; set; }

        public double FinalResultsMainToRemote { get; set; }
        public double FinalResultsRemoteToMain { get; set; }
        public int Wavelength { get; set; }
    }
}
