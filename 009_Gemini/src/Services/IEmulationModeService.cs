/*
 * Reports whether emulation mode is currently enabled.
 */
namespace Gemini.Services
{
	public interface IEmulationModeService
	{
		bool IsEmulationModeEnabled ();
	}
}
