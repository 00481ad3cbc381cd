using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Accessibility
{
    /// <summary>
    /// This is the IAccessible COM interface. The GUID and DispIds must match the COM definition
    /// for late binding.
    /// </summary>
    [Guid("618736E0-3C3D-11CF-810C-00AA00389B71")]
    [ComImport, TypeIdentifier]
    public interface IAccessible
    {
        /// <summary>
        /// Exposed as an indexer named accName, so it takes the child id as its argument.
        /// </summary>
        [IndexerName("accName")]
        string this[[In][Optional][MarshalAs(UnmanagedType.Struct)] object varChild]
        {
            [DispId(-5003)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(-5003)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// The value getter and setter share one DispId, as the COM property get and put pairs do.
        /// </summary>
        [return: MarshalAs(UnmanagedType.BStr)]
        [DispId(-5004)]     
        string get_accValue([In][MarshalAs(UnmanagedType.Struct)][Optional] object varChild);

        [DispId(-5004)]
        void set_accValue([In][Optional][MarshalAs(UnmanagedType.Struct)] object varChild, [In][MarshalAs(UnmanagedType.BStr)] string pszValue);

        [DispId(-5007)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object get_accState([In][Optional][MarshalAs(UnmanagedType.Struct)] object varChild);
    }
}
