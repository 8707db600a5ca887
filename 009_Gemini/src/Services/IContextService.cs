/*
 * Supplies the current context as an untyped object.
 */
namespace Gemini.Services
{
	public interface IContextService
	{
		object GetCurrentContext();
	}
}
