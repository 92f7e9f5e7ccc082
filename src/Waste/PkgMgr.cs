/*
 * Carries package asset bytes between managed code and a native library. RawAsset is a base whose
 * members return null or zero until a subclass overrides them, and its Dispose just forwards to
 * OnDispose. RawData holds either a managed array or a native buffer of byteCount bytes. It
 * exposes that data as a managed array or as an address, and its Dispose frees the pin and the
 * native buffer.
 */
using System;
using System.Runtime.InteropServices;
using Waste.PkgTools;

namespace Waste
{
    public class RawAsset : IDisposable
    {
        public virtual string name => null;
        public virtual byte[] bytes => null;
        public virtual string text => null;
        public virtual unsafe byte* bytep => null;
        public virtual int byteCount => 0;
        public virtual unsafe char* charp => null;
        public virtual int charCount => 0;

        public virtual void OnDispose() { }
        public void Dispose()
        {
            OnDispose();
        }
    }

    internal struct RawData : IDisposable
    {
        public byte[] data;          // data from client malloc, let CLR to care it.
        public IntPtr raw;          // native buffer pointer, from  libxpq3
        public int byteCount;

        private static byte[] BytesEmpty = new byte[0];

        /// <summary>
        /// Copies the native buffer into a managed array only once and keeps the copy in data. A
        /// byteCount of 0 gives a shared empty array and a negative one gives null. RawData is a
        /// struct, so the cached array stays only in the instance the getter ran on.
        /// </summary>
        public byte[] bytes
        {
            get
            {
                if (data != null)
                    return data;
                if (byteCount <= 0)
                {
                    return byteCount == 0 ? BytesEmpty : null;
                }
                if (raw != IntPtr.Zero)
                {
                    data = new byte[byteCount];
                    System.Runtime.InteropServices.Marshal.Copy(raw, data, 0, byteCount);
                }
                return data;
            }
        }
        private GCHandle handle;

        /// <summary>
        /// Uses the native pointer first. Otherwise it pins the managed array on first use, so the
        /// address stays fixed until Dispose frees the handle.
        /// </summary>
        public IntPtr dataAddr
        {
            get
            {
                if (raw != IntPtr.Zero)
                {
                    return raw;
                }
                if (data == null || byteCount <= 0)
                {
                    return IntPtr.Zero;
                }
                if (!handle.IsAllocated) {
                    handle = GCHandle.Alloc(data, GCHandleType.Pinned);
                }
                return handle.AddrOfPinnedObject();

            }
        }

        public unsafe byte* bytep
        {
            get { return (byte*) dataAddr.ToPointer(); }
        }

        /// <summary>
        /// A negative byteCount marks the data as absent, matching the null that bytes returns in
        /// that case.
        /// </summary>
        public bool valid => byteCount >= 0;

        public void Dispose()
        {
            if (handle.IsAllocated) {
                handle.Free();
            }
            if (raw != IntPtr.Zero)
            {
                Waste.PkgTools.PkgFunctions.destroyBuffer(raw);
                raw = IntPtr.Zero;
            }
        }
    }
}
