/*
 * Returns an EfiMeasurement's main and overlay data, each as a Base64 string.
 */
using Gemini.Models;

namespace Gemini.Client
{
	public interface IEfiDataLoader
	{
		string loadMainEfiDataAsBase64(EfiMeasurement efiMeasurement);
		string loadOverlayEfiDataAsBase64(EfiMeasurement efiMeasurement);
	}
}
