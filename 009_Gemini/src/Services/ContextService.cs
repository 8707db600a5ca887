using Android.App;

namespace Gemini.Services
{
	/// <summary>
	/// Hands out the application context, which lives as long as the process.
	/// </summary>
	public class ContextService : IContextService
	{
		public object GetCurrentContext()
		{
			return Application.Context;
		}
	}
}
