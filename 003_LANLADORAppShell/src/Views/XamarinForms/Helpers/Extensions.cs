using System;
using System.Reflection;
using System.Threading.Tasks;

using Xamarin.Forms.Internals;

namespace LANLADOR.AppShell.Views.XamarinForms.Helpers
{
    public static class Extensions
    {
        /// <summary>
        /// A task that has already finished, shared for methods that have no asynchronous work to
        /// do.
        /// </summary>
        public static readonly Task CompletedTask = Task.FromResult<bool>( false );

        /// <summary>
        /// Obtains a properties value with reflection
        /// </summary>
        /// <returns>The property value.</returns>
        /// <param name="source">Source.</param>
        /// <param name="propName">Property name.</param>
        public static object GetPropertyValue( this Object source, String propName )
        {
            // A null source, or a name that is not a public instance property, gives null, not an
            // exception, so null can also mean a real null value.
            if( source == null ) { return null; }

            Type type = source.GetType();
            if( type == null ) { return null; }

            return type.GetProperty( propName )
                       ?.GetValue( source );
        }

        /// <summary>
        /// Sets a properties value with reflection
        /// </summary>
        /// <param name="source">Source.</param>
        /// <param name="propName">Property name.</param>
        /// <param name="value">Property value.</param>
        public static void SetPropertyValue( this Object source, String propName, Object value )
        {
            // A null source or an unknown property name is ignored without any error; a value of
            // the wrong type still throws from SetValue.
            if( source == null ) { return; }

            Type type = source.GetType();
            if( type == null ) { return; }

            type.GetProperty( propName )
                 ?.SetValue( source, value );
        }
    }
}
