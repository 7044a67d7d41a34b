/*
 * Declares .NET views of Windows Installer automation objects, so managed code can drive an
 * installer session, preview its UI, query a database through views, and read or write summary
 * information. All five interfaces are imported COM dispatch interfaces. Calls are routed by the
 * DispId on each member, not by its .NET name, so renaming a member does no harm but changing a
 * DispId binds it to a different automation member. Values cross as BSTR strings, interface
 * pointers or VARIANTs (UnmanagedType.Struct). A Session hands out related objects such as its
 * Database, and a View is executed before rows are fetched from it.
 */
namespace WindowsInstaller {
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Previews installer UI without running an install. Dialogs and billboards are named by
    /// string, and the indexer reads or sets properties under DispId 1.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FDispatchable), Guid("000C109A-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface UIPreview {
        [DispId(3), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void ViewBillboard([In, MarshalAs(UnmanagedType.BStr)] string Control, [In, MarshalAs(UnmanagedType.BStr)] string Billboard);
        [DispId(2), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void ViewDialog([In, MarshalAs(UnmanagedType.BStr)] string Dialog);
        /// <summary>
        /// IndexerName gives this indexer the metadata name Property instead of Item. COM still
        /// binds it by DispId 1, so the getter and the setter must keep that same DispId.
        /// </summary>
        [IndexerName("Property"), DispId(1)]
        string this[[In, MarshalAs(UnmanagedType.BStr)] string Name] { [return: MarshalAs(UnmanagedType.BStr)] [DispId(1), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] get; [DispId(1), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }

    [Guid("000C1095-0000-0000-C000-000000000046"), TypeLibType(TypeLibTypeFlags.FDispatchable), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface StringList : IEnumerable
    {
        [DispId(0)]
        string this[int Index] { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] get; }
        [DispId(1)]
        int Count { [DispId(1), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] get; }
        /// <summary>
        /// DispId -4 is the standard DISPID_NEWENUM. The custom marshaler wraps the returned
        /// IEnumVARIANT as an IEnumerator, so foreach over a StringList works. The new modifier
        /// hides the inherited IEnumerable.GetEnumerator with this COM-bound one.
        /// </summary>
        [DispId(-4), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    /// <summary>
    /// Works on a running installation: its properties, run modes, folder paths, actions, condition
    /// evaluation, feature and component states, and costs.
    /// </summary>
    [ComImport, Guid("000C109E-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface Session {
        [DispId(1)]
        Installer Installer { [DispId(1), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [IndexerName("Property"), DispId(2)]
        string this[[In, MarshalAs(UnmanagedType.BStr)] string Name] { [return: MarshalAs(UnmanagedType.BStr)] [DispId(2), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] get; [DispId(2), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(3)]
        int Language { [DispId(3), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] get; }
        /// <summary>
        /// C# cannot declare a named property that takes an argument, so parameterized automation
        /// properties such as Mode appear as SpecialName get_/set_ method pairs that share one
        /// DispId. For example, get_Mode and set_Mode both use DispId 4, and the new value is
        /// passed as the last argument p1.
        /// </summary>
        [DispId(4), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), SpecialName]
        bool get_Mode([In] MsiRunMode Flag);
        [DispId(4), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), SpecialName]
        void set_Mode([In] MsiRunMode Flag, [In] bool p1);
        [DispId(5)]
        Database Database { [DispId(5), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// SourcePath has only a getter, under DispId 6, while TargetPath below pairs get_ and set_
        /// under DispId 7. Source folders can therefore be read but not redirected through this
        /// interface.
        /// </summary>
        [DispId(6), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), SpecialName]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_SourcePath([In, MarshalAs(UnmanagedType.BStr)] string Folder);
        [DispId(7), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), SpecialName]
        void set_TargetPath([In, MarshalAs(UnmanagedType.BStr)] string Folder, [In, MarshalAs(UnmanagedType.BStr)] string p1);
        [DispId(7), SpecialName, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_TargetPath([In, MarshalAs(UnmanagedType.BStr)] string Folder);
        [DispId(8), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        MsiDoActionStatus DoAction([In, MarshalAs(UnmanagedType.BStr)] string Action);
        /// <summary>
        /// Mode is Optional and marshaled as a VARIANT, so callers may omit it. The returned status
        /// reports how the sequence finished.
        /// </summary>
        [DispId(9), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        MsiDoActionStatus Sequence([In, MarshalAs(UnmanagedType.BStr)] string Table, [In, MarshalAs(UnmanagedType.Struct), Optional] object Mode);
        [DispId(10), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        MsiEvaluateCondition EvaluateCondition([In, MarshalAs(UnmanagedType.BStr)] string Expression);
        [DispId(11), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string FormatRecord([In, MarshalAs(UnmanagedType.Interface)] Record Record);
        [DispId(12), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        MsiMessageStatus Message([In] MsiMessageType Kind, [In, MarshalAs(UnmanagedType.Interface)] Record Record);
        [DispId(13), SpecialName, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        MsiInstallState get_FeatureCurrentState([In, MarshalAs(UnmanagedType.BStr)] string Feature);
        [DispId(14), SpecialName, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        MsiInstallState get_FeatureRequestState([In, MarshalAs(UnmanagedType.BStr)] string Feature);
        /// <summary>
        /// The request-state setters reuse their getter's DispId: 14 here and 18 for components. A
        /// setter given its own DispId would call a different automation member.
        /// </summary>
        [DispId(14), SpecialName, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void set_FeatureRequestState([In, MarshalAs(UnmanagedType.BStr)] string Feature, [In] MsiInstallState p1);
        [DispId(15), SpecialName, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int get_FeatureValidStates([In, MarshalAs(UnmanagedType.BStr)] string Feature);
        [DispId(16), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), SpecialName]
        int get_FeatureCost([In, MarshalAs(UnmanagedType.BStr)] string Feature, [In] MsiCostTree CostTree, [In] MsiInstallState State);
        [DispId(17), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), SpecialName]
        MsiInstallState get_ComponentCurrentState([In, MarshalAs(UnmanagedType.BStr)] string Component);
        [SpecialName, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(18)]
        MsiInstallState get_ComponentRequestState([In, MarshalAs(UnmanagedType.BStr)] string Component);
        [SpecialName, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(18)]
        void set_ComponentRequestState([In, MarshalAs(UnmanagedType.BStr)] string Component, [In] MsiInstallState p1);
        /// <summary>
        /// SetInstallLevel is a plain method rather than a property, so this interface has no
        /// matching getter for the install level.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(19)]
        void SetInstallLevel([In] int Level);
        [DispId(20)]
        bool VerifyDiskSpace { [DispId(20), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] get; }
        [DispId(21), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), SpecialName]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_ProductProperty([In, MarshalAs(UnmanagedType.BStr)] string Property);
        [DispId(22), SpecialName, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        FeatureInfo get_FeatureInfo([In, MarshalAs(UnmanagedType.BStr)] string Feature);
        /// <summary>
        /// 0x17 is 23, which continues the numbering after FeatureInfo at 22.
        /// </summary>
        [DispId(0x17), SpecialName, MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        RecordList get_ComponentCosts([In, MarshalAs(UnmanagedType.BStr)] string Component, [In] MsiInstallState State);
    }

    /// <summary>
    /// A query cursor over a database. Execute binds optional parameters from a Record and runs the
    /// query, and Fetch is then called repeatedly to get rows.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDispatchable), Guid("000C109C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComImport]
    public interface View {
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(1)]
        void Execute([MarshalAs(UnmanagedType.Interface), Optional, In] Record Params);
        /// <summary>
        /// Returns the next row as a Record. When the rows are used up, the automation layer
        /// returns null, which is the usual way to end a fetch loop.
        /// </summary>
        [DispId(2), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Record Fetch();
        [DispId(3), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void Modify([In] MsiViewModify Mode, [MarshalAs(UnmanagedType.Interface)] Record Record);
        [DispId(4), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void Close();
        /// <summary>
        /// Returns a Record that describes the view's columns. Info chooses which column detail is
        /// reported.
        /// </summary>
        [DispId(5), IndexerName("ColumnInfo")]
        Record this[[In] MsiColumnInfo Info] { [DispId(5), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(6)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetError();
    }

    /// <summary>
    /// Summary information of an installer package, addressed by integer property id.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FDispatchable), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("000C109B-0000-0000-C000-000000000046")]
    public interface SummaryInfo {
        [DispId(2)]
        int PropertyCount { [DispId(2), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] get; }
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(3)]
        void Persist();
        /// <summary>
        /// Values cross as VARIANTs, so the type of the returned object depends on the Pid. Changes
        /// made through the setter are committed to the package by Persist.
        /// </summary>
        [IndexerName("Property"), DispId(1)]
        object this[[In] int Pid] { [DispId(1), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Struct)] get; [DispId(1), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
    }
}
