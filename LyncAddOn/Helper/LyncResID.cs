/*
 * Named unsigned 32-bit resource identifiers for Lync 2010 dial pad elements and Lync 2013 share
 * command strings.
 */
namespace  LyncAddOn.Helper
{

    public enum LyncResID : uint
    {
        LYNC2010_DIALPAD_CLOSE = 0xF6F1,
        LYNC2010_DIALPAD_MESSAGE = 0x27B,
        LYNC2010_DIALPAD_WNDTITLE = 0xEB2A,
        LYNC2010_DIALPAD_PANEL = 0xF701,
        LYNC2013_CMDSTR_DESKTOP = 0xF702,
        LYNC2013_CMDSTR_PROGRAM = 0xF703,
        LYNC2013_CMDSTR_PRIMARY_MONITOR = 0xF704,
        LYNC2013_CMDSTR_SECONDARY_MONITOR = 0xF705,
    }
}
