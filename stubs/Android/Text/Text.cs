// Stand-in for the host: Android.Text (HTML to styled text, text-change events, link movement); not part of the app.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence { }

    public enum FromHtmlOptions { ModeLegacy = 0, ModeCompact = 63 }

    /// <summary>Styled text; ToString gives the plain text a person reads.</summary>
    sealed class Spanned : Java.Lang.Object, ISpanned
    {
        readonly string text;
        internal readonly string Link;
        internal Spanned(string text, string link = null) { this.text = text; Link = link; }
        public override string ToString() => text;
    }

    public static class Html
    {
        public static ISpanned FromHtml(string source) => FromHtml(source, FromHtmlOptions.ModeLegacy);

        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            source ??= "";
            string s = Regex.Replace(source, "\\s+", " ");
            s = Regex.Replace(s, "<br\\s*/?>", "\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, "</?(p|div|h[1-6])(\\s[^>]*)?>", flags == FromHtmlOptions.ModeLegacy ? "\n\n" : "\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, "<(script|style)[^>]*>.*?</\\1>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            s = Regex.Replace(s, "<[^>]*>", "");
            s = WebUtility.HtmlDecode(s);
            s = Regex.Replace(s, " *\n *", "\n").Trim(' ');
            // Only the first link's href is kept here; Android's Spanned keeps a span for every
            // link in the text.
            var href = Regex.Match(source, "<a\\s[^>]*href=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            return new Spanned(s, href.Success ? href.Groups[1].Value : null);
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after)
        {
            Text = text; Start = start; BeforeCount = before; AfterCount = after;
        }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod : Android.Runtime.IJavaObject { }

    /// <summary>Makes the links of a TextView's text open when tapped.</summary>
    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}
