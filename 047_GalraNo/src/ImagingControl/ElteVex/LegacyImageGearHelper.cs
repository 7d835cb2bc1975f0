/*
 * Copies raw bytes into and out of sequential-layout objects through a temporary unmanaged HGlobal
 * block. Before each copy it checks that the marshaled size of the object equals the number of
 * bytes involved.
 */
namespace GalraNo.ImagingControl.ElteVex
{
    using System;
    using System.Runtime.InteropServices;

    internal static class LegacyImageGearHelper
    {
        /// <summary>
        /// Uses the whole buffer, so its length must equal the marshaled size of T exactly.
        /// </summary>
        public static void LoadStructureFromBuffer<T>(ref T structure, Byte[] buffer) where T : new()
        {
            LoadStructureFromBuffer(ref structure, buffer, 0, buffer.Length);
        }

        public static void LoadStructureFromBuffer<T>(ref T structure, Byte[] buffer, int start, int length) where T : new()
        {
            // For a class T, default(T) is null, so a fresh instance is created. The object
            // overload of PtrToStructure below fills that existing instance, which requires T to
            // be a formatted class such as ART_POINTS.
            T tmp = default(T);
            if (tmp == null) tmp = new T();

            try
            {
                int structSize = Marshal.SizeOf(tmp);
                // The sizes must match exactly: ART_POINTS holds two Int32 fields (8 bytes), which
                // is why callers pass a length of 8.
                if (structSize != length)
                {
                    throw new ImagingException("Structure and buffer are different sizes.",
                                               "structure size", structSize, "buffer size", length);
                }

                IntPtr input = Marshal.AllocHGlobal(length);
                try
                {
                    // Copies the slice from start to start + length into unmanaged memory, then
                    // reads the fields from there.
                    Marshal.Copy(buffer, start, input, length);
                    Marshal.PtrToStructure(input, tmp);
                }
                finally
                {
                    if (input != IntPtr.Zero)
                        Marshal.FreeHGlobal(input);
                }
            }
            catch (Exception e)
            {
                // On any failure a disposable instance is disposed and the exception rethrown, so
                // the caller's structure reference is never replaced.
                if (tmp != null && tmp is IDisposable)
                {
                    ((IDisposable)tmp).Dispose();
                }
                throw e;
            }

            structure = tmp;
        }

        public static void LoadBufferFromStructure<T>(Byte[] buffer, T structure)
        {
            int structSize = Marshal.SizeOf(structure);
            int bufferSize = buffer.Length;
            if (structSize != bufferSize)
            {
                throw new ImagingException("Structure and buffer are different sizes.",
                                           "structure size", structSize, "buffer size", bufferSize);
            }

            // The block is freshly allocated, so StructureToPtr is told not to free any old
            // contents (false) before writing.
            IntPtr dest = Marshal.AllocHGlobal(buffer.Length);

            try
            {
                Marshal.StructureToPtr(structure, dest, false);
                Marshal.Copy(dest, buffer, 0, buffer.Length);
            }
            finally
            {
                if (dest != IntPtr.Zero)
                    Marshal.FreeHGlobal(dest);
            }
        }
    }
}
