/*
 * Offers independent text helpers that share no state and can be called in any order. Two chains
 * of literal replacements map German letters, § and the apostrophe to and from multi-character
 * sequences. A parser guesses whether '.' or ',' is the decimal separator in a number string. A
 * helper downloads an image URL and decodes it into an Android bitmap.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Android.Graphics;
using System.Net;
using System.Threading.Tasks;
using System.Net.Http;

namespace AlvaVel
{
    public class BW0CharConverters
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
            // Runs after the pairs above because a lone Ã starts each of them; moved earlier it
            // would turn, say, Ã¤ into ß¤.
            text = Regex.Replace(text, "Ã", "ß");
            text = Regex.Replace(text, "â", "'");

            return text;
        }

        public string ConverterFromUTF8(string text)
        {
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
        /// <summary>
        /// Throws on null input, and if the current culture cannot parse any one of the three
        /// variants, FormatException comes from the upfront conversions before any check runs.
        /// </summary>
        public double ConvertToDouble(string InputString)
        {
           
            if (InputString.Length == 0)
            {
               
                return 0;
            }

            bool hasSeparator = false;
            if (InputString.Contains(".") || InputString.Contains(","))
            {
                hasSeparator = true;
            }
            double asIs = Convert.ToDouble(InputString);
            double withComma = Convert.ToDouble(InputString.Replace(".", ","));
            double withDot = Convert.ToDouble(InputString.Replace(",", "."));
            // A variant wins outright when its culture-formatted value reads exactly like the
            // input, e.g. "42" gives 42.
            if (asIs.ToString() == InputString)
            {
                return Convert.ToDouble(InputString);
            }
            else if (withComma.ToString() == InputString)
            {
                return Convert.ToDouble(InputString);
            }
            else if (withDot.ToString() == InputString)
            {
                return Convert.ToDouble(InputString);
            }

            // Otherwise the first variant whose formatted value still shows a separator wins;
            // under en-US, "2,5" parses as 25 both as is and with commas, but with dots gives 2.5,
            // which is returned.
            if (hasSeparator)
            {
                if (asIs.ToString().Contains(".") || asIs.ToString().Contains(","))
                {
                    return asIs;
                }
            }
            if (hasSeparator)
            {
                if (withComma.ToString().Contains(".") || withComma.ToString().Contains(","))
                {
                    return withComma;
                }
            }
            if (hasSeparator)
            {
                if (withDot.ToString().Contains(".") || withDot.ToString().Contains(","))
                {
                    return withDot;
                }
            }
            // Reached when no variant matches and none keeps a fraction, such as "1.000" or "3,0":
            // the separator is then read as the decimal point.
            if (hasSeparator)
            {
                return Convert.ToDouble(InputString.Replace(",", "."), CultureInfo.InvariantCulture);
            }
            return 0;
        }

        /// <summary>
        /// Has no await, so the download blocks the caller before the task completes; any failure
        /// is swallowed and, like empty data, yields null.
        /// </summary>
        public async Task<Bitmap> GetPicandConvert(string ToastPictureURL)
        {
            Bitmap bitmap = null;
            try
            {
                using (var webClient = new WebClient())
                {
                   
                    var imageBytes = webClient.DownloadData(ToastPictureURL);
                    if (imageBytes != null && imageBytes.Length > 0)
                    {
                        bitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                       
                    }
                }
            }

            catch
            {

            }
            return bitmap;
        }
    }
}
