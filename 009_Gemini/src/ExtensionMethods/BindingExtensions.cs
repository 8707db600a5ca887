/*
 * Adds an MVVM Light binding to a DisposableBindings collection as a chained call on the binding
 * itself.
 */
using GalaSoft.MvvmLight.Helpers;
using Gemini.Utilities;

namespace Gemini.ExtensionMethods
{
    public static class BindingExtensions
    {
        public static void DisposeWith(this Binding binding, DisposableBindings disposableBindings)
        {
            disposableBindings.Add(binding);
        }
    }
}
