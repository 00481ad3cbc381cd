// Stand-in for the browser's document interop assembly (mshtml), which no package registry
// serves. It holds only the members that the add-on calls on the loaded page's document.
namespace mshtml
{
    public interface HTMLDocument
    {
        string title { get; }

        string url { get; }

        /// <summary>
        /// The page element with this id, or null when the page has none.
        /// </summary>
        object getElementById(string v);
    }
}
