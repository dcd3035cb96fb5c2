using System;
using System.Runtime.InteropServices;

namespace Daldevel.NativeSessions
{
    // The pixels of a remote screen (32 bits per pixel, Cairo's RGB24 layout) that a session decodes into and a
    // renderer draws from. Writers and readers lock Lock.
    public interface IMemoryBuffer
    {
        IntPtr Handle { get; }

        object Lock { get; }

        int Size { get; }
    }

    // A memory buffer allocated outside the managed heap (native decoders write into it).
    public sealed class UnmanagedMemoryBuffer : IMemoryBuffer, IDisposable
    {
        private UnmanagedMemoryBuffer(int size)
        {
            this.Size = size;
            this.Handle = Marshal.AllocHGlobal(size);
            for (int offset = 0; offset < size; offset += 4096)
                Marshal.Copy(new byte[Math.Min(4096, size - offset)], 0, this.Handle + offset, Math.Min(4096, size - offset));
        }

        ~UnmanagedMemoryBuffer()
        {
            this.Dispose();
        }

        public IntPtr Handle { get; private set; }

        public object Lock { get; } = new object();

        public int Size { get; }

        public static UnmanagedMemoryBuffer NewInstance(int size) => new UnmanagedMemoryBuffer(size);

        public void Dispose()
        {
            lock (this.Lock)
            {
                if (this.Handle != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(this.Handle);
                    this.Handle = IntPtr.Zero;
                }
            }

            GC.SuppressFinalize(this);
        }
    }
}
