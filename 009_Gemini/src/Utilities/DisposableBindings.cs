/*
 * Collects MVVM Light bindings so they can be detached together: Clear detaches each added binding
 * and then empties the list, so the collector can be reused.
 */
namespace Gemini.Utilities {
    using GalaSoft.MvvmLight.Helpers;
    using System.Collections.Generic;

    public class DisposableBindings {
        public void Add (Binding binding) {
            _bindings.Add(binding);
        }

        public void Clear() {
            foreach (var b in _bindings) {
                b.Detach();
            }
            _bindings.Clear();
        }

        private IList<Binding> _bindings = new List<Binding>();
    }
}
