// Stands in for Mono.Android's Android.Runtime: the resource id hook of generated Resource classes, [Preserve]
// (a note to the linker, which doesn't run here), and the stream invokers that hand Java streams to .NET callers
// (their I/O failures surface as Java.IO.IOException).
using System;
using System.IO;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        DoNotRegister = 16,
        TransferGlobalRef = 2,
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }

    /// <summary>The assemblies of the app's process: those loaded in this stand-in's own load context.</summary>
    internal static class AppAssemblies
    {
        public static System.Collections.Generic.IEnumerable<System.Reflection.Assembly> All
        {
            get { return System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(typeof(AppAssemblies).Assembly).Assemblies; }
        }
    }

    public static class ResourceIdManager
    {
        /// <summary>Library ids are final as generated here, so there is nothing to update.</summary>
        public static void UpdateIdValues()
        {
        }
    }

    /// <summary>A readable .NET stream over a socket stream; a closed or broken socket raises Java.IO.IOException.</summary>
    public class InputStreamInvoker : Stream
    {
        private readonly Stream _inner;

        public InputStreamInvoker(Stream inner)
        {
            _inner = inner;
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        public override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                return _inner.Read(buffer, offset, count);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                throw new Java.IO.IOException(e.Message, e);
            }
        }

        public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }

    /// <summary>A writable .NET stream over a socket stream; a closed or broken socket raises Java.IO.IOException.</summary>
    public class OutputStreamInvoker : Stream
    {
        private readonly Stream _inner;

        public OutputStreamInvoker(Stream inner)
        {
            _inner = inner;
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

        public override void Write(byte[] buffer, int offset, int count)
        {
            try
            {
                _inner.Write(buffer, offset, count);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                throw new Java.IO.IOException(e.Message, e);
            }
        }

        public override void Flush()
        {
            try
            {
                _inner.Flush();
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                throw new Java.IO.IOException(e.Message, e);
            }
        }

        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
