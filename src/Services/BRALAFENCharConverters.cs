/*
 * Converts text between fixed character sequences and German special characters, both ways. It
 * also parses numbers written with either a dot or a comma as the decimal separator, and downloads
 * an image into an Android bitmap. The methods share no state.
 */
using System.Text.RegularExpressions;
using System;
using System.Globalization;
using System.Net;
using System.Threading.Tasks;
using Android.Graphics;


namespace AlvaVel.Services
{
    public class BRALAFENCharConverters
    {

        /// <summary>
        /// Each replacement works on the output of the one before. The multi-character sequences
        /// are therefore handled before the later single-character rule, which would otherwise
        /// break them up.
        /// </summary>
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
            text = Regex.Replace(text, "Ã", "ß"); //wird eigentlich nicht benötigt und schmeißt ungewollte Fehler
            text = Regex.Replace(text, "â", "'");
            return text;
        }

        /// <summary>
        /// Maps each special character back to its sequence, reversing the first method except for
        /// its lone-character rule.
        /// </summary>
        public string ConverterFromUTF8(string text)
        {
            text = Regex.Replace(text, "Ä","Ã„" );
            text = Regex.Replace(text, "Ö","Ã–"  );
            text = Regex.Replace(text, "Ü","Ãœ"  );
            text = Regex.Replace(text, "ä","Ã¤" );
            text = Regex.Replace(text, "ö","Ã¶"  );
            text = Regex.Replace(text, "ü","Ã¼"  );
            text = Regex.Replace(text, "§","Â§" );
            text = Regex.Replace(text, "ß","ÃŸ" );
            text = Regex.Replace(text, "'", "â" );
            return text;
        }

        /// <summary>
        /// Parses the input three ways with the current culture: as given, with dots made commas,
        /// and with commas made dots. It returns the first reading whose printed form equals the
        /// input, or else the first reading that prints a separator. For example, under a culture
        /// with a comma as decimal separator, "3.5" reads as 35 as given, no reading prints "3.5",
        /// and the comma reading 3.5 is returned because it prints "3,5". Text that cannot be
        /// parsed throws FormatException.
        /// </summary>
        public  double  ConvertToDouble(string InputString)
        {
            // Empty input gives 0.0 instead of a parse error.
            if (InputString.Length == 0)
            {
                return 0.0;
            }

            bool WithDecimalValue = false;


            if ((InputString.Contains(".")) || (InputString.Contains(",")))
            {
                WithDecimalValue = true;
            }
            double asIs = Convert.ToDouble(InputString);
            double withComma = Convert.ToDouble(InputString.Replace(".", ","));
            double withDot = Convert.ToDouble(InputString.Replace(",", "."));

            if ((asIs.ToString()) == InputString)
            {
                return Convert.ToDouble(InputString);
            }

            if ((withComma.ToString()) == InputString)
            {
                return Convert.ToDouble(InputString);
            }

            if ((withDot.ToString()) == InputString)
            {
                return Convert.ToDouble(InputString);
            }

            if (WithDecimalValue)
            {
                if ((asIs.ToString().Contains(".")) || (asIs.ToString().Contains(",")))
                {
                    return asIs;
                }
            }

            if (WithDecimalValue)
            {
                if ((withComma.ToString().Contains(".")) || (withComma.ToString().Contains(",")))
                {
                    return withComma;
                }
            }

            if (WithDecimalValue)
            {
                if ((withDot.ToString().Contains(".")) || (withDot.ToString().Contains(",")))
                {
                    return withDot;
                }
            }

            // Reached when the fraction is zero, e.g. "3.0" or "1.000" (no variant prints a
            // separator then): the separator is read as the decimal point.
            if (WithDecimalValue)
            {
                return Convert.ToDouble(InputString.Replace(",", "."), CultureInfo.InvariantCulture);
            }
            return 0.0;
        }

        /// <summary>
        /// Downloads synchronously despite the async signature. Any failure, an empty download or
        /// bytes that cannot be decoded give null.
        /// </summary>
        public async Task<Bitmap> GetPicandConvert(string ToastPictureURL)
        {
            Bitmap image = null;

            try
            {
                using (var webClient = new WebClient())
                {
                    var imageBytes = webClient.DownloadData(ToastPictureURL);
                    if (imageBytes != null && imageBytes.Length > 0)
                    {

                        image = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);

                    }
                }
            }
            catch { }
            return image;

        }

    }
}
