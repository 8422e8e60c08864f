using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace AlvaVel.Services
{
    public class BWSUSCharConverters
    {
        /// <summary>
        /// Each replacement collapses a two-character sequence into one character. "ÃŸ" must be
        /// replaced before the lone "Ã"; otherwise its first character would become "ß" and the "Ÿ"
        /// would be left behind. Any lone "Ã" still left at that step becomes "ß".
        /// </summary>
        public string ConverterToUTF8(string CRequester)
        {
            CRequester = Regex.Replace(CRequester, "Ã„", "Ä");
            CRequester = Regex.Replace(CRequester, "Ã–", "Ö");
            CRequester = Regex.Replace(CRequester, "Ãœ", "Ü");
            CRequester = Regex.Replace(CRequester, "Ã¤", "ä");
            CRequester = Regex.Replace(CRequester, "Ã¶", "ö");
            CRequester = Regex.Replace(CRequester, "Ã¼", "ü");
            CRequester = Regex.Replace(CRequester, "Â§", "§");
            CRequester = Regex.Replace(CRequester, "ÃŸ", "ß");
            CRequester = Regex.Replace(CRequester, "Ã", "ß");
            CRequester = Regex.Replace(CRequester, "â", "'");
            return CRequester;
        }

        /// <summary>
        /// Reverses most of ConverterToUTF8. An apostrophe becomes "â", which ConverterToUTF8 turns
        /// back into "'".
        /// </summary>
        public string ConverterFromUTF8(string CRequester)
        {
            CRequester = Regex.Replace(CRequester, "Ä", "Ã„");
            CRequester = Regex.Replace(CRequester, "Ö", "Ã–");
            CRequester = Regex.Replace(CRequester, "Ü", "Ãœ");
            CRequester = Regex.Replace(CRequester, "ä", "Ã¤");
            CRequester = Regex.Replace(CRequester, "ö", "Ã¶");
            CRequester = Regex.Replace(CRequester, "ü", "Ã¼");
            CRequester = Regex.Replace(CRequester, "§", "Â§");
            CRequester = Regex.Replace(CRequester, "ß", "ÃŸ");
            CRequester = Regex.Replace(CRequester, "'", "â");
            return CRequester;
        }

        /// <summary>
        /// Same parsing as SimpleUpdateService.ConvertToDouble, but the round-trip test needs exact
        /// equality with the culture's text. Empty gives 0; null or non-numeric input throws.
        /// </summary>
        public double ConvertToDouble(string InputString)
        {
            if (InputString.Length == 0)
            {
                return 0;
            }
            bool separatorFound = false;
            if (InputString.Contains(".") || InputString.Contains(","))
            { separatorFound = true; }

            var parsedAsIs = Convert.ToDouble(InputString);
            var parsedWithComma = Convert.ToDouble(InputString.Replace(".", ","));
            var parsedWithPoint = Convert.ToDouble(InputString.Replace(",", "."));

            if (parsedAsIs.ToString() == InputString)
            { return Convert.ToDouble(InputString); }
            if (parsedWithComma.ToString() == InputString)
            { return Convert.ToDouble(InputString); }
            if (parsedWithPoint.ToString() == InputString)
            { return Convert.ToDouble(InputString); }

            if (separatorFound)
            {
                if (parsedAsIs.ToString().Contains(".") || parsedAsIs.ToString().Contains(","))
                {
                    return parsedAsIs;
                }
            }
            if (separatorFound)
            {
                if (parsedWithComma.ToString().Contains(".") || parsedWithComma.ToString().Contains(","))
                {
                    return parsedWithComma;
                }
            }
            if (separatorFound)
            {
                if (parsedWithPoint.ToString().Contains(".") || parsedWithPoint.ToString().Contains(","))
                {
                    return parsedWithPoint;
                }
            }
            // No variant prints a separator when the fraction is zero, e.g. "3.0": the separator
            // is then read as the decimal point.
            if (separatorFound)
            {
                return Convert.ToDouble(InputString.Replace(",", "."), CultureInfo.InvariantCulture);
            }
            return 0;
        }
    }
}
