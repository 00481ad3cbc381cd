using System;
using System.Collections.Generic;
using System.Windows;
using LyncAddOn.Constant;

namespace LyncAddOn.Helper
{
    public class ResourceStringUtil
    {
        static Dictionary<string, string> _defaultEngLyncRes = new Dictionary<string, string>()
        {
            {"LYNC2010_DIALPAD_CLOSE", "Close"},
            {"LYNC2010_DIALPAD_MESSAGE", "Message"},
            {"LYNC2010_DIALPAD_WNDTITLE", "Dial Pad Popup"},
            {"LYNC2010_DIALPAD_PANEL", "Voice Controls Dial Pad"},
            {"LYNC2013_CMDSTR_DESKTOP", "Desktop"},
            {"LYNC2013_CMDSTR_PROGRAM", "Program"},
            {"LYNC2013_CMDSTR_PRIMARY_MONITOR", "Primary Monitor"},
            {"LYNC2013_CMDSTR_SECONDARY_MONITOR", "Secondary Monitor"},
        };

        public static ShareType ElementStringToShareType(string elementName)
        {
            foreach (ShareType type in Enum.GetValues(typeof(ShareType)))
            {
                if (type == ShareType.UnknownShareType)
                    continue;

                string lyncResIDName = "LYNC2013_CMDSTR_" + type.ToString().ToUpper();
                object tmpStr = null;
                try
                {
                    LyncResID lyncResID = (LyncResID)Enum.Parse(typeof(LyncResID), lyncResIDName);
                    tmpStr = GetLyncResString(lyncResID);
                }
                catch (Exception)
                {
                }

                if (elementName.Equals(tmpStr))
                {
                    return type;
                }
            }
            return ShareType.UnknownShareType;
        }

        public static string GetLyncResString(LyncResID resID)
        {
            string retStr = Application.Current.TryFindResource(resID.ToString()) as string;
            if (retStr == null)
            {
                _defaultEngLyncRes.TryGetValue(resID.ToString(), out retStr);
            }
            return retStr;
        }
    }
}
