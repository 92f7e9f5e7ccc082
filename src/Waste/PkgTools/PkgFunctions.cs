/*
 * Binds managed delegates to functions that a native library exports by index. The static
 * constructor asks getPkgFunction for each FuncList entry and turns each pointer into a typed
 * delegate, so every binding exists before any member of PkgFunctions is first used. Xpq3Updater
 * owns one update-package handle: it opens it through openPackage, forwards applyPatch calls to
 * it, and releases it through closePackage in Dispose. RawData frees native buffers through
 * destroyBuffer.
 */
using System;
using System.Runtime.InteropServices;
namespace Waste.PkgTools
{
    /// <summary>
    /// The constructor throws when the native open returns a zero handle, so a constructed instance
    /// always starts with a live handle.
    /// </summary>
    internal class Xpq3Updater : IDisposable
    {
        IntPtr rawPkg;

        public Xpq3Updater(string pkgPath)
        {
            rawPkg = PkgFunctions.openPackage(pkgPath);
            if (rawPkg == IntPtr.Zero)
            {
                throw new Exception("can't open package: " + pkgPath);
            }
        }

        /// <summary>
        /// After Dispose the handle is zero, and the method returns false instead of passing a zero
        /// handle to the native call.
        /// </summary>
        public bool applyPatch(string patchPath)
        {
            if (rawPkg == IntPtr.Zero)
                return false;
            return PkgFunctions.applyPatch(rawPkg, patchPath);
        }
        
        public void Dispose()
        {
            // Zeroing the handle after closing means a second Dispose does not close the same
            // handle again.
            if (rawPkg != IntPtr.Zero)
            {
                PkgFunctions.closePackage(rawPkg);
                rawPkg = IntPtr.Zero;
            }
        }
    }

    internal static class PkgFunctions
    {
        #region update

        /// <summary>
        /// These three update delegates are bound last in the static constructor, from FuncList
        /// values 100 to 102.
        /// </summary>
        internal delegate IntPtr FuncOpenPackage(string pkgPath);

        internal delegate bool FuncApplyPatch(IntPtr pkg, string patchPath);

        internal delegate void FuncClosePackage(IntPtr pkg);

        /// <summary>
        /// Returns the native function pointer for a FuncList value, and every delegate field below
        /// is built from its result.
        /// </summary>
        [DllImport("XpqUnity", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr getPkgFunction(int funcIdx);

        internal static FuncOpenPackage openPackage;
        internal static FuncApplyPatch applyPatch;
        internal static FuncClosePackage closePackage;
        #endregion
        public static FuncInitPkgSystem initPkgSystem;
        public static FuncOpenPkg openPkg;
        public static FuncOpenPkg openPkgInAssets;
        public static FuncClosePkg closePkg;
        public static FuncDestroyBuffer destroyBuffer;
        public static FuncGetFileContent getFileContent;
        public static FuncGetFileIntoBuffer getFileIntoBuffer;
        public static FuncGetFileSize getFileSize;
        public static FuncReadBuffer readBuffer;
        public static FuncListFile listPkgFile;
        public static FuncGetAllFileInfo getAllFileInfo;
        public static FuncGetRawFileInfo getRawFileInfo;
        public static FuncVoidEmpty releaseAllPkg;

        public static FuncCountOfFileOpened countOfFileOpened;


        /// <summary>
        /// The bindings run out of index order, which is harmless because each call names its
        /// FuncList member. Marshal.GetDelegateForFunctionPointer throws on a zero pointer. An
        /// exception here fails the type initializer, so every later access to PkgFunctions throws
        /// TypeInitializationException.
        /// </summary>
        static PkgFunctions()
        {
            // 0
            IntPtr funcPtr = getPkgFunction((int)FuncList.initPkgSystem);
            // The cast does not check the native signature, so each delegate type must match what
            // the library exports at that index.
            initPkgSystem = (FuncInitPkgSystem) Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(FuncInitPkgSystem));
            // 1
            funcPtr = getPkgFunction((int)FuncList.openPkg);
            openPkg = (FuncOpenPkg) Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(FuncOpenPkg));
            // 2
            funcPtr = getPkgFunction((int)FuncList.openPkgInAssets);
            openPkgInAssets = (FuncOpenPkg) Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(FuncOpenPkg));
            // 3
            funcPtr = getPkgFunction((int)FuncList.closePkg);
            closePkg = (FuncClosePkg) Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(FuncClosePkg));
            // 4
            funcPtr = getPkgFunction((int)FuncList.listFile);
            listPkgFile = (FuncListFile) Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(FuncListFile));
            // 5
            funcPtr = getPkgFunction((int)FuncList.getAllFileInfo);
            getAllFileInfo = (FuncGetAllFileInfo) Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(FuncGetAllFileInfo));
            // 6
            funcPtr = getPkgFunction((int)FuncList.getFileContent);
            getFileContent = (FuncGetFileContent) Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(FuncGetFileContent));
            // 9
            funcPtr = getPkgFunction((int)FuncList.getFileIntoBuffer);
            getFileIntoBuffer = (FuncGetFileIntoBuffer) Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(FuncGetFileIntoBuffer));
            // 7
            funcPtr = getPkgFunction((int)FuncList.getFileSize);
            getFileSize = (FuncGetFileSize) Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(FuncGetFileSize));
            // 8
            funcPtr = getPkgFunction((int)FuncList.readBuffer);
            readBuffer = (FuncReadBuffer) Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(FuncReadBuffer));
            // 10
            funcPtr = getPkgFunction((int)FuncList.getRawFileInfo);
            getRawFileInfo = (FuncGetRawFileInfo) Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(FuncGetRawFileInfo));
            // 11
            funcPtr = getPkgFunction((int)FuncList.destroyBuffer);
            destroyBuffer = (FuncDestroyBuffer) Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(FuncDestroyBuffer));
            // 12
            funcPtr = getPkgFunction((int)FuncList.releaseAllPkg);
            releaseAllPkg = (FuncVoidEmpty) Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(FuncVoidEmpty));
            // 13
            funcPtr = getPkgFunction((int)FuncList.countOfFileOpened);
            countOfFileOpened = (FuncCountOfFileOpened) Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(FuncCountOfFileOpened));

            // update functions
            funcPtr = getPkgFunction((int)FuncList.openPkg4Update);
            openPackage = (FuncOpenPackage) Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(FuncOpenPackage));
            funcPtr = getPkgFunction((int)FuncList.applyPatch);
            applyPatch = (FuncApplyPatch) Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(FuncApplyPatch));
            funcPtr = getPkgFunction((int)FuncList.closePkg4Update);
            closePackage = (FuncClosePackage) Marshal.GetDelegateForFunctionPointer(funcPtr, typeof(FuncClosePackage));
        }

        /// <summary>
        /// The values are the indices passed to getPkgFunction. The first fourteen run implicitly
        /// from 0 to 13, so inserting or reordering a member above countOfFileOpened changes every
        /// later index. The explicit 100 fixes the update group, making applyPatch 101 and
        /// closePkg4Update 102.
        /// </summary>
        public enum FuncList
        {
            initPkgSystem,
            openPkg,
            openPkgInAssets,
            closePkg,
            listFile,
            getAllFileInfo,
            getFileContent,
            getFileSize,
            readBuffer,
            getFileIntoBuffer,
            getRawFileInfo,
            destroyBuffer,
            releaseAllPkg,
            countOfFileOpened,
            openPkg4Update = 100,
            applyPatch,
            closePkg4Update,
        }

        public delegate void FuncInitPkgSystem(string dataPath);

        public delegate IntPtr FuncGetAppPath();

        /// <summary>
        /// openPkg and openPkgInAssets share this signature: both return a package handle and write
        /// an offset through the out parameter.
        /// </summary>
        public delegate IntPtr FuncOpenPkg(string pkgPath, out int offset);

        public delegate int FuncGetRawFileInfo(IntPtr Pkg, int starIdx);
        public delegate int FuncGetFileContent(IntPtr Pkg, int starIdx, out IntPtr fileContent);

        /// <summary>
        /// The managed array is marshalled to native code for the call, with bufferSize passed
        /// alongside it as the size.
        /// </summary>
        public delegate int FuncGetFileIntoBuffer(IntPtr Pkg, int starIdx, byte[] buffer, int bufferSize);

        public delegate int FuncGetFileSize(IntPtr Pkg, int starIdx);

        /// <summary>
        /// Unlike getFileIntoBuffer, this takes a raw destination address and a starting offset, so
        /// callers can pass pinned or native memory such as RawData.dataAddr.
        /// </summary>
        public delegate int FuncReadBuffer(IntPtr Pkg, int starIdx, int offset, IntPtr buffer, int bufferSize);

        public delegate void FuncClosePkg(IntPtr pkg);

        public delegate int FuncListFile(IntPtr pkg, string path, out IntPtr ptrFileContent);

        public delegate IntPtr FuncGetAllFileInfo(IntPtr pkg);

        public delegate void FuncDestroyBuffer(IntPtr pointer);

        public delegate int FuncCountOfFileOpened();

        public delegate void FuncVoidEmpty();
    }

}
