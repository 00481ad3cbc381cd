using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Accessibility
{
    /// <summary>
    /// This is the IAccessible COM interface. The GUID and DispIds must match the COM definition
    /// for late binding, and the member order its vtable for calls through it.
    /// </summary>
    [Guid("618736E0-3C3D-11CF-810C-00AA00389B71")]
    [ComImport, TypeIdentifier]
    public interface IAccessible
    {
        // Members are declared in the COM vtable's order, so the three that come before accName
        // hold their slots.
        [DispId(-5000)]
        object accParent { [return: MarshalAs(UnmanagedType.IDispatch)] get; }

        [DispId(-5001)]
        int accChildCount { get; }

        [DispId(-5002)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object get_accChild([In][MarshalAs(UnmanagedType.Struct)] object varChild);

        /// <summary>
        /// Exposed as an indexer named accName, so it takes the child id as its argument. Its
        /// setter sits near the end of the vtable, as put_accName.
        /// </summary>
        [IndexerName("accName")]
        string this[[In][Optional][MarshalAs(UnmanagedType.Struct)] object varChild]
        {
            [DispId(-5003)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// The value getter and setter share one DispId, as the COM property get and put pairs do.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(-5004)]     
        string get_accValue([In][MarshalAs(UnmanagedType.Struct)][Optional] object varChild);

        [DispId(-5005)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_accDescription([In][Optional][MarshalAs(UnmanagedType.Struct)] object varChild);

        [DispId(-5006)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object get_accRole([In][Optional][MarshalAs(UnmanagedType.Struct)] object varChild);

        [DispId(-5007)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object get_accState([In][Optional][MarshalAs(UnmanagedType.Struct)] object varChild);

        // The slots between accState and the two setters.
        [DispId(-5008)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_accHelp([In][Optional][MarshalAs(UnmanagedType.Struct)] object varChild);

        [DispId(-5009)]
        int get_accHelpTopic([MarshalAs(UnmanagedType.BStr)] out string pszHelpFile, [In][Optional][MarshalAs(UnmanagedType.Struct)] object varChild);

        [DispId(-5010)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_accKeyboardShortcut([In][Optional][MarshalAs(UnmanagedType.Struct)] object varChild);

        [DispId(-5011)]
        object accFocus { [return: MarshalAs(UnmanagedType.Struct)] get; }

        [DispId(-5012)]
        object accSelection { [return: MarshalAs(UnmanagedType.Struct)] get; }

        [DispId(-5013)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string get_accDefaultAction([In][Optional][MarshalAs(UnmanagedType.Struct)] object varChild);

        [DispId(-5014)]
        void accSelect([In] int flagsSelect, [In][Optional][MarshalAs(UnmanagedType.Struct)] object varChild);

        [DispId(-5015)]
        void accLocation(out int pxLeft, out int pyTop, out int pcxWidth, out int pcyHeight, [In][Optional][MarshalAs(UnmanagedType.Struct)] object varChild);

        [DispId(-5016)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object accNavigate([In] int navDir, [In][Optional][MarshalAs(UnmanagedType.Struct)] object varStart);

        [DispId(-5017)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object accHitTest([In] int xLeft, [In] int yTop);

        [DispId(-5018)]
        void accDoDefaultAction([In][Optional][MarshalAs(UnmanagedType.Struct)] object varChild);

        [DispId(-5003)]
        void put_accName([In][Optional][MarshalAs(UnmanagedType.Struct)] object varChild, [In][MarshalAs(UnmanagedType.BStr)] string pszName);

        [DispId(-5004)]
        void set_accValue([In][Optional][MarshalAs(UnmanagedType.Struct)] object varChild, [In][MarshalAs(UnmanagedType.BStr)] string pszValue);
    }
}
