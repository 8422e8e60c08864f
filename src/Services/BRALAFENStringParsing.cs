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

            // The search starts at index 1, so a tag at position 0 is not found; a missing start
            // tag leaves startIndex at Start.Length - 1.
            startIndex = (ParsingText.IndexOf(Start, 1) + Start.Length);
            endIndex = ParsingText.IndexOf(End, 1);

            try
            {
                // For "x<a> hi </a>" and "a" this gives "hi"; a missing or misplaced end tag gives
                // an empty string.
                RetValue = ParsingText.Substring(startIndex, (endIndex - startIndex)).Trim();
            }
            catch (ArgumentOutOfRangeException aor)
            {
                RetValue = "";
            }

            return RetValue;
        }
    }
}
