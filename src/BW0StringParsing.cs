/*
 * Returns the trimmed text between the first <tag> and the first </tag> found after index 0, or an
 * empty string when either tag is missing or the closing tag comes first.
 */
namespace AlvaVel
{
    public class BW0StringParsing
    {
        public string Parsing(string ParsingText, string SearchText) {
            int istart = 0;
            int istop = 0;
            string startTag = "<" + SearchText + ">";
            string endTag = "</" + SearchText + ">";
            string Result = "";
            istart = ParsingText.IndexOf(startTag);
            // For "<a> x </a>" and "a": istart 0 and istop 6 give length 6-0-3=3 and " x ",
            // trimmed to "x". A negative length throws and is caught below.
            istop = ParsingText.IndexOf(endTag, 1);
            try
            {
                // A missing opening tag gives "" as well.
                Result = istart < 0 ? "" : ParsingText.Substring(istart + startTag.Length, istop - istart - startTag.Length).Trim();
            }
            catch (System.ArgumentOutOfRangeException)
            {
                Result = "";
            }
            return Result;
        }

    }
}
