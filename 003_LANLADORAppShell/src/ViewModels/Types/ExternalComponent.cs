/*
 * Plain data holder describing an external component by name, EULAUrl and version string, each
 * property simply reading and writing its private field.
 */
using System;

namespace LANLADOR.AppShell.ViewModels.Types
{
	public class ExternalComponent
	{
		public String ComponentName { get { return _componentName; } set { _componentName = value; } }
		public string EULAUrl { get { return _EULAUrl; } set { _EULAUrl = value; } } 
		public string Version { get { return _version; } set { _version = value; } }


		private string _componentName;
		private string _EULAUrl;
		private string _version;
    }
}
