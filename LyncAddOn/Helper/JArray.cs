using System.Collections.Generic;
using System.Reflection;
using System.Windows.Controls;

namespace LyncAddOn.Helper
{
    /// <summary>
    /// The entries of a script object that the content page returns, name to text, in the order
    /// the page lists them.
    /// </summary>
    public class JArray : List<KeyValuePair<string, string>>
    {
        /// <summary>
        /// Calls the page's script function funcName and reads the entries of the object it
        /// returns. The object comes back as a COM object whose entries are listed as properties.
        /// </summary>
        public static JArray ExeJSPArrayFunc(WebBrowser browser, string funcName)
        {
            JArray entries = new JArray();
            IReflect scriptObject = browser.InvokeScript(funcName) as IReflect;
            if (scriptObject == null)
                return entries;

            foreach (PropertyInfo property in scriptObject.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                object value = property.GetValue(scriptObject, null);
                entries.Add(new KeyValuePair<string, string>(property.Name, value == null ? null : value.ToString()));
            }
            return entries;
        }

        public static Dictionary<string, string> ExeJSPArrayFuncToDict(WebBrowser browser, string funcName)
        {
            Dictionary<string, string> entries = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> entry in ExeJSPArrayFunc(browser, funcName))
            {
                entries[entry.Key] = entry.Value;
            }
            return entries;
        }
    }
}
