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
        Bitmap myBitmap;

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
            // Must run after the two-character "Ã" patterns above, otherwise their leading "Ã"
            // would already be replaced.
            CRequester = Regex.Replace(CRequester, "Ã", "ß");
            CRequester = Regex.Replace(CRequester, "â", "'");

            return CRequester;
        }

        /// <summary>
        /// Reverses ConverterToUTF8 except for the lone "Ã" rule, so a round trip is not guaranteed
        /// for every input.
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
        public double ConvertToDouble(string InputString)
        {
           
            // Empty input returns 0; null input throws on Length.
            if (InputString.Length == 0)
            {
               
                return 0;
            }

            bool haveDotAtthebeginning = false;
            if (InputString.Contains(".") || InputString.Contains(","))
            {
                haveDotAtthebeginning = true;
            }
            double asIs = Convert.ToDouble(InputString);
            double withComma = Convert.ToDouble(InputString.Replace(".", ","));
            double withDot = Convert.ToDouble(InputString.Replace(",", "."));
            // The first variant whose formatted value equals the input exactly wins, e.g. "2" or
            // "2,5" on a comma locale.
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

            // Otherwise a variant that kept a decimal separator is preferred, so a separator read
            // as a thousands group is passed over.
            if (haveDotAtthebeginning)
            {
                if (asIs.ToString().Contains(".") || asIs.ToString().Contains(","))
                {
                    return asIs;
                }
            }
            if (haveDotAtthebeginning)
            {
                if (withComma.ToString().Contains(".") || withComma.ToString().Contains(","))
                {
                    return withComma;
                }
            }
            if (haveDotAtthebeginning)
            {
                if (withDot.ToString().Contains(".") || withDot.ToString().Contains(","))
                {
                    return withDot;
                }
            }
            // Reached when no variant matches and none keeps a fraction, such as "1.000" or "3,0":
            // the separator is then read as the decimal point.
            if (haveDotAtthebeginning)
            {
                return Convert.ToDouble(InputString.Replace(",", "."), CultureInfo.InvariantCulture);
            }
            return 0;
        }

        public async Task<Bitmap> GetPicandConvert(string ToastPictureURL)
        {
            Bitmap bitmap = null;
            try
            {
                using (var webClient = new WebClient())
                {
                   
                    // Blocks the calling thread; any download or decode failure yields null.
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
