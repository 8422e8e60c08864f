using System;
using Android.Speech.Tts;
using Android.Widget;
using Java.Util;

namespace AlvaVel.Common
{
    /// <summary>
    /// Wraps Android Text-to-Speech using the Google engine. Speaking waits for OnInit because the
    /// engine is not usable until it has initialised.
    /// </summary>
    public class TextToSpeechImplementation : Java.Lang.Object, TextToSpeech.IOnInitListener
    {
        TextToSpeech speaker;
        string toSpeak;
        public void Speak(Android.Content.Context c, string text)
        {

            try
            {
                toSpeak = text;
                if (speaker == null)
                {
                    Locale locale = new Locale("de_DE", "DEU");

                    // Two engines are created here. Only the global one is used for Speak and
                    // Stop, while the local one only receives the locale and stops a second call
                    // from creating engines again.
                    VariablenPublic.TextToSpeak = new TextToSpeech(c, this, "com.google.android.tts");

                    speaker = new TextToSpeech(c, this, "com.google.android.tts");
                    speaker.SetLanguage(locale);

                }
                else
                {
                    // Reached only when the same instance is used again; the engine is already
                    // initialised, so it can speak straight away.
                    VariablenPublic.TextToSpeak.Speak(toSpeak, QueueMode.Flush, null, null);
                }

            }
            catch
            {
                try
                {
                    // The toast is posted to the main looper so it can be shown even if this
                    // method is called from a thread other than the UI thread.
                    new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
                    {

                        Toast.MakeText(c, "Die Funktion der Sprachausgabe steht auf ihrem Gerät leider nicht zur Verfügung.", ToastLength.Long).Show();
                    });
                }

                catch
                {

                }
            }



        }

        public void OnInit(OperationResult status)
        {

            // If initialisation fails, the call does nothing at all and no message is shown.
            if (status.Equals(OperationResult.Success))
            {
                VariablenPublic.TextToSpeak.Speak(toSpeak, QueueMode.Flush, null, null);

            }
        }

        public void SpeakStop()
        {
            try
            {
                // If Speak has never run, the global may be null. The resulting exception is
                // swallowed, so the activity's toast in its catch block is not triggered by this.
                VariablenPublic.TextToSpeak.Stop();
            }
            catch
            {
                
            }


        }

    }
 




}
