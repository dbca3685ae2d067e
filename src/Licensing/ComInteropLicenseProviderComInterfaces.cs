/*
 * Declares, inside the partial ComInteropLicenseProvider, a native COM interface binding and a
 * small managed property-bag contract. IComStorageNode is ComImport with InterfaceIsIUnknown, so
 * the runtime calls its methods by vtable slot, and the order in which they are declared is the
 * binding itself: reordering, inserting or removing a method makes calls reach the wrong native
 * function. Every method uses PreserveSig, so callers get raw HRESULT values as ints instead of
 * exceptions. IComPropertyBag is an ordinary managed interface with a string indexer and Clone.
 */
using System;
using System.Security.Cryptography;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace Licensing
{
    internal partial class ComInteropLicenseProvider : LicenseProvider
    {
        /// <summary>
        /// The GUID is the interface ID used when a COM object is cast to this type. The runtime
        /// queries the object for it, and if the object does not support it the cast throws
        /// InvalidCastException.
        /// </summary>
        [ComImport, GuidAttribute("dc12a681-737f-11cf-884d-00aa004b2e24"), InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IComStorageNode
        {
            /// <summary>
            /// With PreserveSig the int result is the native HRESULT, returned unchanged. Zero or a
            /// positive value means success and a negative value means failure, and no exception is
            /// thrown, so each call site must test the value itself.
            /// </summary>
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int GetRootEnumerator(out ComStorageHandle p0);
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int GetItemInfo([In, MarshalAsAttribute(UnmanagedType.LPWStr)] String p0, [In] int p1, out Object p2, out int p3, out int p4);
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int SetItemInfo([In, MarshalAsAttribute(UnmanagedType.LPWStr)] String p0, [In] int p1, [In] Object p2, [In] int p3);
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int DeleteItem([In, MarshalAsAttribute(UnmanagedType.LPWStr)] String p0);
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int GetItemList([In, MarshalAsAttribute(UnmanagedType.LPWStr)] String p0, [In] int p1, [In] ref Object p2,
                [Out, MarshalAsAttribute(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_BSTR)] out String[] p3);
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int BeginEnumeration([In] int p0);
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int GetSessionInfo([In] int p0, [Out, MarshalAsAttribute(UnmanagedType.BStr)] String p1, out Object p2, out int p3, out int p4);
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int Reset();
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int OpenItem([In, MarshalAsAttribute(UnmanagedType.LPWStr)] String p0, out ComStorageHandle p1);

            /// <summary>
            /// Nodes returned through out parameters arrive as runtime callable wrappers. Each
            /// wrapper keeps the native object alive until it is collected or released with
            /// Marshal.ReleaseComObject.
            /// </summary>
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int GetParent(out IComStorageNode p0);
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int GetNameById([In] int p0, [MarshalAsAttribute(UnmanagedType.BStr)] out String p1);
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int GetChild([In] int p0, out IComStorageNode p1);
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int CreateChild([In] int p0, out IComStorageNode p1);
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int AttachNode([In] int p0, [In] IComStorageNode p1);
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int ReadTextValue([In, MarshalAsAttribute(UnmanagedType.LPWStr)] String p0, [MarshalAsAttribute(UnmanagedType.BStr)] out String p1);
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int ValidatePath([In, MarshalAsAttribute(UnmanagedType.LPWStr)] String p0);
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int CreateItem([In, MarshalAsAttribute(UnmanagedType.LPWStr)] String p0, [In] int p1, out IComStorageNode p2, out IComStorageNode p3);
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int CopyItem([In, MarshalAsAttribute(UnmanagedType.LPWStr)] String p0, [In] int p1, [In] IComStorageNode p2, [In] IComStorageNode p3);
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int HasItem([In, MarshalAsAttribute(UnmanagedType.LPWStr)] String p0);
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int SelectNode([In] int p0);
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int GetNodeInfo([In] int p0, [Out, MarshalAsAttribute(UnmanagedType.BStr)] String p1,
                out IComStorageNode p2, out IComStorageNode p3);
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int Commit();
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int FindItem([In, MarshalAsAttribute(UnmanagedType.LPWStr)] String p0, out ComStorageHandle p1);
            [MethodImplAttribute(MethodImplOptions.PreserveSig)]
            int ReadName([In, MarshalAsAttribute(UnmanagedType.LPWStr)] String p0, [MarshalAsAttribute(UnmanagedType.BStr)] out String p1);
        }
        /// <summary>
        /// This interface has no ComImport or GUID, so it is implemented in managed code and its
        /// member order does not matter. The indexer returns a ComPropertyValue for a string key,
        /// and Clone returns another bag.
        /// </summary>
        internal interface IComPropertyBag
        {
            ComInteropLicenseProvider.ComPropertyValue this[String p0] { get; }
            ComInteropLicenseProvider.IComPropertyBag Clone();
        }
    }
}
