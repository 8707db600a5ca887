/*
 * Reads a Java object's Instance property by reflection and returns null if the property is
 * missing or its value is not a TResult.
 */
namespace Gemini.Utilities {
    using System;
    using System.Reflection;

    public static class ObjectTypeHelper {
        public static TResult Cast<TResult>(Java.Lang.Object obj) where TResult : class {
            PropertyInfo pi = obj.GetType().GetProperty("Instance");

            return (pi == null) ? null : pi.GetValue(obj, null) as TResult;
        }
    }
}
