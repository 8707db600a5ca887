using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;

namespace Gemini.Tests.Instrument
{
    /// <summary>
    /// Runs a static method of this assembly in a load context of its own, so the process-wide singletons
    /// of the app's libraries (FoundationManager, GeminiDevice's protocol chain, SimpleIoc.Default) start
    /// fresh there, as they do in the app, and other tests keep theirs.
    /// </summary>
    public sealed class IsolatedScenario : AssemblyLoadContext
    {
        private readonly string _dir;

        private IsolatedScenario() : base("instrument-scenario")
        {
            _dir = AppContext.BaseDirectory;
        }

        protected override Assembly Load(AssemblyName name)
        {
            string path = Path.Combine(_dir, name.Name + ".dll");
            return File.Exists(path) ? LoadFromAssemblyPath(path) : null;
        }

        public static Dictionary<string, string> Run(Type type, string method, params object[] args)
        {
            Assembly tests = new IsolatedScenario().LoadFromAssemblyPath(type.Assembly.Location);
            try
            {
                return (Dictionary<string, string>)tests.GetType(type.FullName).GetMethod(method).Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                throw new Exception(e.InnerException.ToString());
            }
        }
    }
}
