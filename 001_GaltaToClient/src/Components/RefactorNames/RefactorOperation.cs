using System.Text.RegularExpressions;

namespace GaltaTo.Client.Components.RefactorNames
{
    /// <summary>
    /// The find and replace the user is composing. Every kind of name is shown until switched off.
    /// </summary>
    public class RefactorOperation
    {
        public string SearchText { get; set; }
        public string ReplaceText { get; set; }
        public bool IgnoreCase { get; set; }
        public bool SheetNumbers { get; set; } = true;
        public bool SheetNames { get; set; } = true;
        public bool ViewNames { get; set; } = true;
        public bool ViewTitlesOnSheet { get; set; } = true;

        public StringComparison StringComparison => IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        public RegexOptions RegexOptions => IgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None;
    }
}
