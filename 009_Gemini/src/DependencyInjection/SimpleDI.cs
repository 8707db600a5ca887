/*
 * A lazily created, process-wide registry that holds one object per type: Add stores an instance
 * under a type, and Get returns it, or returns null and writes a console line when nothing is
 * registered.
 */
namespace Gemini.DependencyInjection {
    using System;
    using System.Collections.Generic;

    public class SimpleDI {

        private static readonly Lazy<SimpleDI> _singleton = new Lazy<SimpleDI>(() => {
            return new SimpleDI();
        });

        public static SimpleDI Instance => _singleton.Value;

        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        private SimpleDI() {
            
        }

        public void Add(object instance, Type asType) {
            // Dictionary.Add throws if the type is already registered, so each type can be
            // registered only once.
            _instances.Add(asType, instance);
        }

        public T Get<T>() where T:class {
            var type = typeof(T);
            T instance = (T) (_instances.ContainsKey(type) ? _instances[type] : null);
            if(instance == null) {
                Console.WriteLine($"[SimpleDI] Failed to produce service");
            }
            return instance;
        }
    }
}
