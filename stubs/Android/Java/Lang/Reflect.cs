// Stands in for Mono.Android's Java.Lang.Reflect: invoking a method found through Java.Lang.Class.
using System.Reflection;

namespace Java.Lang.Reflect
{
    public sealed class Method : Java.Lang.Object
    {
        private readonly MethodInfo _method;

        internal Method(MethodInfo method)
        {
            _method = method;
        }

        public Java.Lang.Object Invoke(Java.Lang.Object receiver, params Java.Lang.Object[] args)
        {
            try
            {
                // Results that are not peer objects, such as strings or ints, become null; Java
                // would box them.
                return _method.Invoke(receiver, args) as Java.Lang.Object;
            }
            catch (TargetInvocationException e)
            {
                throw new InvocationTargetException(e.InnerException);
            }
        }
    }

    public class InvocationTargetException : Java.Lang.Exception
    {
        public InvocationTargetException(System.Exception cause) : base(cause == null ? null : cause.Message, cause)
        {
        }
    }
}
