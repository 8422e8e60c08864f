using System.Net;
using System.Text.RegularExpressions;

namespace AlvaVel.Helpers
{
    /// <summary>
    /// Strips Joomla plugin markup such as {mprestriction ids="*"}, {/mprestriction} or
    /// {loadposition x} from feed content.
    /// </summary>
    public class Joomla
    {
        static readonly Regex PluginTag = new Regex(@"\{/?[A-Za-z][\w-]*(\s[^{}]*)?\}");

        public string RemoveJoomlaExtensions(string html)
        {
            return PluginTag.Replace(html ?? "", "");
        }

        /// <summary>
        /// Plain text for read-aloud: plugin markup, scripts, styles and tags dropped, entities
        /// decoded and white space collapsed.
        /// </summary>
        public string RemoveJoomlaExtensionsVoice(string html)
        {
            string text = Regex.Replace(RemoveJoomlaExtensions(html), @"<(script|style)\b.*?</\1\s*>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", " "));
            return Regex.Replace(text, @"\s+", " ").Trim();
        }
    }
}
