// Stands in for Mono.Android's Java.Lang types: the base object, the throwable hierarchy, threads,
// StringBuilder and the bit of reflection (Class, Method) callers use to reach hidden members.
using System;
using System.Linq;
using System.Reflection;

namespace Java.Lang
{
    /// <summary>Base of every Android peer object. Disposing releases nothing here.</summary>
    public partial class Object : IDisposable
    {
        public Object()
        {
        }

        /// <summary>The constructor the runtime uses to wrap a Java instance; there is no Java side here.</summary>
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }

        /// <summary>A .NET string where Java wants an object becomes a Java String, as Xamarin converts it.</summary>
        public static implicit operator Object(string value)
        {
            return value == null ? null : new String(value);
        }

        /// <summary>The bound Java class's members; generated bindings override it.</summary>
        public virtual Java.Interop.JniPeerMembers JniPeerMembers
        {
            get { return null; }
        }

        protected virtual IntPtr ThresholdClass
        {
            get { return IntPtr.Zero; }
        }

        protected virtual Type ThresholdType
        {
            get { return GetType(); }
        }

        protected void SetHandle(IntPtr value, Android.Runtime.JniHandleOwnership transfer)
        {
            Handle = value;
        }

        public Class Class
        {
            get { return new Class(GetType()); }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public Throwable(string message, System.Exception cause) : base(message, cause)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }

        public Exception(string message, System.Exception cause) : base(message, cause)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException()
        {
        }

        public RuntimeException(string message) : base(message)
        {
        }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }

    public class InterruptedException : Exception
    {
        public InterruptedException(string message) : base(message)
        {
        }
    }

    public class Thread : Object
    {
        /// <summary>Blocks the calling thread; an interrupt of the managed thread surfaces as InterruptedException.</summary>
        public static void Sleep(long millis)
        {
            try
            {
                // A negative millis is not rejected as in Java (IllegalArgumentException): -1
                // becomes Thread.Sleep's infinite wait, and any other negative value throws
                // ArgumentOutOfRangeException.
                System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(millis));
            }
            catch (System.Threading.ThreadInterruptedException e)
            {
                throw new InterruptedException(e.Message);
            }
        }
    }

    public sealed class StringBuilder : Object
    {
        private readonly System.Text.StringBuilder _builder = new System.Text.StringBuilder();

        public StringBuilder Append(string value)
        {
            _builder.Append(value);
            return this;
        }

        public StringBuilder Append(int value)
        {
            _builder.Append(value);
            return this;
        }

        public override string ToString()
        {
            return _builder.ToString();
        }
    }

    /// <summary>The runtime class of a peer object; GetMethod also finds hidden (non-public) members, as Java reflection does.</summary>
    public sealed class Class : Object
    {
        private readonly Type _type;

        internal Class(Type type)
        {
            _type = type;
        }

        public string Name
        {
            get { return _type.FullName; }
        }

        public Reflect.Method GetMethod(string name, params Class[] parameterTypes)
        {
            int count = parameterTypes == null ? 0 : parameterTypes.Length;
            // Unlike Java's getMethod, the name is compared ignoring case and only the parameter
            // count must match, with the types ignored. The first match in GetMethods order wins,
            // and private members of base classes are not seen.
            MethodInfo method = _type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == count);
            if (method == null)
            {
                throw new NoSuchMethodException(name);
            }
            return new Reflect.Method(method);
        }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message)
        {
        }
    }

    public sealed class Boolean : Object
    {
        private readonly bool _value;

        public Boolean(bool value)
        {
            _value = value;
        }

        public bool BooleanValue()
        {
            return _value;
        }

        public override string ToString()
        {
            return _value ? "true" : "false";
        }
    }

    /// <summary>Runs programs of this machine; a program that is not there fails as in Java ("Cannot run program").</summary>
    public sealed class Runtime : Object
    {
        private static readonly Runtime s_runtime = new Runtime();

        public static Runtime GetRuntime()
        {
            return s_runtime;
        }

        public Process Exec(string command)
        {
            // Only the first space splits the command, and the rest goes to .NET as one argument
            // string with its own quoting rules. Java's exec(String) splits every
            // whitespace-separated token and honours no quotes.
            string[] parts = command.Split(new[] { ' ' }, 2);
            var info = new System.Diagnostics.ProcessStartInfo(parts[0], parts.Length > 1 ? parts[1] : "")
            {
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            try
            {
                return new Process(System.Diagnostics.Process.Start(info));
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                throw new Java.IO.IOException("Cannot run program \"" + parts[0] + "\": " + e.Message, e);
            }
        }
    }

    public sealed class Process : Object
    {
        private readonly System.Diagnostics.Process _process;

        internal Process(System.Diagnostics.Process process)
        {
            _process = process;
        }

        public System.IO.Stream InputStream
        {
            get { return _process.StandardOutput.BaseStream; }
        }

        public System.IO.Stream ErrorStream
        {
            get { return _process.StandardError.BaseStream; }
        }

        public System.IO.Stream OutputStream
        {
            get { return _process.StandardInput.BaseStream; }
        }

        public int WaitFor()
        {
            _process.WaitForExit();
            return _process.ExitCode;
        }

        public int ExitValue()
        {
            // Before the process ends, ExitCode throws InvalidOperationException, where Java
            // throws IllegalThreadStateException.
            return _process.ExitCode;
        }

        /// <summary>Ends the process if it still runs.</summary>
        public void Destroy()
        {
            if (!_process.HasExited)
                _process.Kill();
        }
    }

    public class NoSuchMethodException : Exception
    {
        public NoSuchMethodException(string message) : base(message)
        {
        }
    }
}
