/*
 * Extracts the trimmed text between the first <tag> and the first </tag> of a string, and returns
 * empty text when either tag is missing.
 */
using System;


namespace AlvaVel.Services
{
    public class BRALAFENStringParsing
    {
        public string Parsing(string ParsingText, string SearchText)
        {
            int startIndex = 0;
            int endIndex = 0;
            string RetValue = "";

            string Start = "<" + SearchText + ">";
            string End = "</" + SearchText + ">";

            // The start tag is searched from index 0; a missing start tag gives an empty string.
            startIndex = ParsingText.IndexOf(Start);
            endIndex = ParsingText.IndexOf(End, 1);

            try
            {
                // For "<a> x </a>" with "a", the start is 0 and the end is 6, so Substring(3, 3)
                // gives " x " and the result is "x". A missing end tag makes the length negative,
                // which the catch turns into "".
                RetValue = (startIndex < 0) ? "" : ParsingText.Substring(startIndex + Start.Length, (endIndex - startIndex - Start.Length)).Trim();
            }
            catch (ArgumentOutOfRangeException aor)
            {
                RetValue = "";
            }

            return RetValue;
        }
    }
}
