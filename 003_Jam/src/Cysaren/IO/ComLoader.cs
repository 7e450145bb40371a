/*
 * Creates a COM object directly from a DLL file given by path. Each DLL is loaded once per full
 * path and kept in a static cache. Its exported DllGetClassObject is called with the class GUID of
 * TClass to obtain a class factory. The factory then creates the instance, and the result is cast
 * to TInterface.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using Jam.Windows;

namespace Jam.IO
{
    public static class ComLoader
    {
        /// <summary>
        /// Keyed by the result of Path.GetFullPath, so relative and absolute spellings of one file
        /// share a single loaded library. Entries are only added, never removed, so each library
        /// stays loaded for the rest of the process.
        /// </summary>
        private static readonly Dictionary<string, NativeLibrary> _instances = new Dictionary<string, NativeLibrary> { };

        /// <summary>
        /// Managed signature of the DLL's DllGetClassObject export; the Int32 return carries the
        /// HRESULT.
        /// </summary>
        private delegate Int32 DllGetClassObjectDelegate(
            ref Guid rclsid,
            ref Guid riid,
            [MarshalAs(UnmanagedType.Interface)] out object ppunk);

        /// <summary>
        /// Declared with the GUID used as iidClassFactory below, so the runtime can cast the object
        /// returned by DllGetClassObject to this interface. The method order must follow the native
        /// vtable after IUnknown.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("00000001-0000-0000-C000-000000000046")]
        private interface IClassFactory
        {
            void CreateInstance(
                [MarshalAs(UnmanagedType.Interface)] object aggregator,
                ref Guid refiid,
                [MarshalAs(UnmanagedType.Interface)] out object createdObject);

            void LockServer(bool flock);
        }

        public static TInterface CreateComObjectFromDll<TClass, TInterface>(string pPathToDll)
            where TClass : TInterface
        {
            var iidClassFactory = new Guid("00000001-0000-0000-C000-000000000046");
            var host = new Guid("00020400-0000-0000-C000-000000000046");
            object classFactoryAsObject;
            string dllFullPath = Path.GetFullPath(pPathToDll);

            if (!_instances.TryGetValue(dllFullPath, out var instance))
            {
                instance = NativeLibrary.LoadLibrary(dllFullPath);
                _instances.Add(dllFullPath, instance);
            }
            var procTarget = instance.GetProcDelegate<DllGetClassObjectDelegate>("DllGetClassObject");

            // GUID reads the Guid attribute of TClass, so TClass must carry the CLSID that the DLL
            // exports.
            var rclsid = typeof(TClass).GUID;
            procTarget(ref rclsid, ref iidClassFactory, out classFactoryAsObject);

            IClassFactory foo = (IClassFactory)classFactoryAsObject;

            Guid rrefiid = host;
            // A null aggregator requests an object without aggregation, using the interface GUID
            // held in host. The cast on return throws InvalidCastException if the created object
            // does not support TInterface.
            foo.CreateInstance(null, ref rrefiid, out var bogus);

            // Both references point to the same RCW, so the factory is released once.
            Marshal.ReleaseComObject(classFactoryAsObject);

            return (TInterface)bogus;
        }
    }
}
