using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GalaSoft.MvvmLight.Ioc;

namespace LANLADOR.AppShell.Services
{
    /// <summary>
    /// The AppShell's container: MVVM Light's SimpleIoc, plus a listing of what is registered and
    /// a check that every registered class can have its constructor arguments resolved.
    /// </summary>
    public class AtlasIoc : SimpleIoc, IAtlasIoc
    {
        private static readonly object DefaultLock = new object();
        private static AtlasIoc _default;

        public new static AtlasIoc Default
        {
            get
            {
                lock (DefaultLock)
                {
                    return _default ?? (_default = new AtlasIoc());
                }
            }
        }

        /// <summary>
        /// Writes each registered service type, with its class when one was given, to the
        /// debug output.
        /// </summary>
        public void DumpRegistrations()
        {
            foreach (var line in Registrations().Select(r => r.Value == null ? r.Key.FullName : $"{r.Key.FullName} -> {r.Value.FullName}"))
            {
                System.Diagnostics.Debug.WriteLine($"AtlasIoc: {line}");
            }
        }

        /// <summary>
        /// Writes to the debug output each registered class whose constructor takes a type that
        /// is not registered.
        /// </summary>
        public void AnalyzeDependencies()
        {
            foreach (var registration in Registrations().Where(r => r.Value != null))
            {
                var constructor = registration.Value.GetTypeInfo().DeclaredConstructors
                    .Where(c => c.IsPublic && !c.IsStatic)
                    .OrderByDescending(c => c.GetParameters().Length)
                    .FirstOrDefault();
                if (constructor == null)
                    continue;
                foreach (var parameter in constructor.GetParameters().Where(p => !IsRegisteredType(p.ParameterType)))
                {
                    System.Diagnostics.Debug.WriteLine($"AtlasIoc: {registration.Value.FullName} needs {parameter.ParameterType.FullName}, which is not registered");
                }
            }
        }

        private bool IsRegisteredType(Type type)
        {
            return Registrations().Any(r => r.Key == type);
        }

        /// <summary>
        /// Service type to class (null for factory registrations), read from SimpleIoc's maps.
        /// </summary>
        private List<KeyValuePair<Type, Type>> Registrations()
        {
            var result = new List<KeyValuePair<Type, Type>>();
            var classMap = typeof(SimpleIoc).GetField("_interfaceToClassMap", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(this) as IDictionary;
            var factories = typeof(SimpleIoc).GetField("_factories", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(this) as IDictionary;
            lock (this)
            {
                if (classMap != null)
                {
                    foreach (DictionaryEntry entry in classMap)
                        result.Add(new KeyValuePair<Type, Type>((Type)entry.Key, (Type)entry.Value ?? (Type)entry.Key));
                }
                if (factories != null)
                {
                    foreach (DictionaryEntry entry in factories)
                    {
                        if (result.All(r => r.Key != (Type)entry.Key))
                            result.Add(new KeyValuePair<Type, Type>((Type)entry.Key, null));
                    }
                }
            }
            return result;
        }
    }
}
