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
            bool floatcount = false;
            if (InputString.Contains(".") || InputString.Contains(","))
            { floatcount = true; }

            var convtodouble = Convert.ToDouble(InputString);
            var convtodouble2 = Convert.ToDouble(InputString.Replace(".", ","));
            var convtodouble3 = Convert.ToDouble(InputString.Replace(",", "."));

            if (convtodouble.ToString() == InputString)
            { return Convert.ToDouble(InputString); }
            if (convtodouble2.ToString() == InputString)
            { return Convert.ToDouble(InputString); }
            if (convtodouble3.ToString() == InputString)
            { return Convert.ToDouble(InputString); }

            if (floatcount)
            {
                if (convtodouble.ToString().Contains(".") || convtodouble.ToString().Contains(","))
                {
                    return convtodouble;
                }
            }
            if (floatcount)
            {
                if (convtodouble2.ToString().Contains(".") || convtodouble2.ToString().Contains(","))
                {
                    return convtodouble2;
                }
            }
            if (floatcount)
            {
                if (convtodouble3.ToString().Contains(".") || convtodouble3.ToString().Contains(","))
                {
                    return convtodouble3;
                }
            }
            // No variant prints a separator when the fraction is zero, e.g. "3.0": the separator
            // is then read as the decimal point.
            if (floatcount)
            {
                return Convert.ToDouble(InputString.Replace(",", "."), CultureInfo.InvariantCulture);
            }
            return 0;
        }
    }
}
