/*
 * Holds five descriptive module values as strings, each with its own display label, plus a header
 * label. It has no logic or validation, so callers fill the values and labels independently.
 */
namespace LANLADOR.Components.UI.AppShell.Framework.Models
{
	public class RogueModuleInformation
	{
		public string ModuleModelNumber { get; set; }
		public string ModuleSerialNumber { get; set; }
		public string ModuleHardwareVersion { get; set; }
		public string ModuleCalibrationDate { get; set; }
		public string ModuleWavelengths { get; set; }
		public string ModuleHeaderLabel { get; set; }
		public string ModuleModelNumberLabel { get; set; }
		public string ModuleSerialNumberLabel { get; set; }
		public string ModuleHardwareVersionLabel { get; set; }
		public string ModuleCalibrationDateLabel { get; set; }
		public string ModuleWavelengthsLabel { get; set; }
	}
}
