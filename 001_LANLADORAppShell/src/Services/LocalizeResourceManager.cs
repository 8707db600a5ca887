/*
 * Looks up localized strings in resources embedded in the assembly that contains T. SetResource
 * must run first to build the ResourceManager from a resource base name. Until then, both
 * GetString overloads throw.
 */
using System;
using System.Reflection;
using System.Resources;
using LANLADOR.AppShell.Services.Interfaces;
using System.Globalization;

namespace LANLADOR.AppShell.Services
{
	public class LocalizeResourceManager<T> : ILocalizeResourceManager<T> where T : class
	{
		public ResourceManager ResourceManager { get; protected set; }

		public string GetString(string key)
		{
			if (ResourceManager == null)
				throw new Exception("ResourceManager is null. You must SetResource id before calling this method");
			// Uses the current UI culture, and ResourceManager returns null when the key is
			// missing.
			return ResourceManager.GetString(key);
		}

		public string GetString(string key, CultureInfo culture)
		{
			if (ResourceManager == null)
				throw new Exception("ResourceManager is null. You must SetResource id before calling this method");
			return ResourceManager.GetString(key, culture);
		}

		public void SetResource(string resourceId)
		{
			// resourceId is the resource base name looked up in T's assembly, and calling this
			// again replaces the previous manager.
			ResourceManager = new ResourceManager(resourceId, typeof(T).GetTypeInfo().Assembly);
		}
	}
}
