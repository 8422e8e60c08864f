/*
 * Repairs and recreates German umlauts, ß, § and an apostrophe that were garbled by reading UTF-8
 * bytes as a single-byte code page. It also parses decimal strings that may use either '.' or ','
 * as the separator. The two text converters are mirror lists of replacements applied in order.
 * ConvertToDouble tries the input as is and with each separator swapped, under the current
 * culture.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace AlvaVel.Services
{
    public class BWSUSCharConverters
    {
        public string ConverterToUTF8(string text)
        {
            text = Regex.Replace(text, "Ã„", "Ä");
            text = Regex.Replace(text, "Ã–", "Ö");
            text = Regex.Replace(text, "Ãœ", "Ü");
            text = Regex.Replace(text, "Ã¤", "ä");
            text = Regex.Replace(text, "Ã¶", "ö");
            text = Regex.Replace(text, "Ã¼", "ü");
            text = Regex.Replace(text, "Â§", "§");
            text = Regex.Replace(text, "ÃŸ", "ß");
            // Runs after every two-character "Ã" sequence has been replaced, so only a lone
            // leftover "Ã" becomes "ß"; moved earlier, it would break "Ã¤" and the others.
            // Example: "GrÃ¼ÃŸe" becomes "Grüße".
            text = Regex.Replace(text, "Ã", "ß");
            text = Regex.Replace(text, "â", "'");
            return text;
        }

        public string ConverterFromUTF8(string text)
        {
            // Reverses ConverterToUTF8 for these characters, so "ä" becomes "Ã¤" and back again.
            text = Regex.Replace(text, "Ä", "Ã„");
            text = Regex.Replace(text, "Ö", "Ã–");
            text = Regex.Replace(text, "Ü", "Ãœ");
            text = Regex.Replace(text, "ä", "Ã¤");
            text = Regex.Replace(text, "ö", "Ã¶");
            text = Regex.Replace(text, "ü", "Ã¼");
            text = Regex.Replace(text, "§", "Â§");
            text = Regex.Replace(text, "ß", "ÃŸ");
            text = Regex.Replace(text, "'", "â");
            return text;
        }

        public double ConvertToDouble(string InputString)
        {
            // Empty text gives 0; null throws on Length.
            if (InputString.Length == 0)
            {
                return 0;
            }
            bool separatorFound = false;
            if (InputString.Contains(".") || InputString.Contains(","))
            { separatorFound = true; }

            // Each parse follows the current culture and throws FormatException on text it cannot
            // read, such as "abc", so all three must succeed before any check runs.
            var parsedAsIs = Convert.ToDouble(InputString);
            var parsedWithComma = Convert.ToDouble(InputString.Replace(".", ","));
            var parsedWithPoint = Convert.ToDouble(InputString.Replace(",", "."));

            if (parsedAsIs.ToString() == InputString)
            { return Convert.ToDouble(InputString); }
            if (parsedWithComma.ToString() == InputString)
            { return Convert.ToDouble(InputString); }
            if (parsedWithPoint.ToString() == InputString)
            { return Convert.ToDouble(InputString); }

            // Example under a culture with '.' as decimal point and ',' as group separator: "1,5"
            // parses as 15 both as is and in the comma variant. Only the point variant, "1.5",
            // prints a separator, so 1.5 is returned.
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
