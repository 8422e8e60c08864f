/*
 * Wraps Android text-to-speech for German read-aloud and keeps the engine in the global
 * VariablenPublic.TextToSpeak, so separate instances share it. On an instance's first call, Speak
 * stores the text and creates the engine with this object as its init listener. The engine calls
 * OnInit once it is ready, and OnInit speaks the stored text. SpeakStop stops whatever the global
 * engine is saying.
 */
using System;
using Android.Speech.Tts;
using Android.Widget;
using Java.Util;

namespace AlvaVel.Common
{
    public class TextToSpeechImplementation : Java.Lang.Object, TextToSpeech.IOnInitListener
    {
        TextToSpeech speaker;
        /// <summary>
        /// Text held for OnInit, which speaks it once the engine has been created.
        /// </summary>
        string toSpeak;
        public void Speak(Android.Content.Context c, string text)
        {

            try
            {
                toSpeak = text;
                // On a first call nothing is spoken here, because engine creation finishes later
                // and OnInit does the speaking.
                if (speaker == null)
                {
                    Locale locale = new Locale("de", "DE");

                    // One engine is created here and replaces the previous global one, which is
                    // shut down. The global is used for Speak and Stop; the local reference sets
                    // the locale and stops a second call from creating an engine again.
                    VariablenPublic.TextToSpeak?.Shutdown();
                    VariablenPublic.TextToSpeak = new TextToSpeech(c, this, "com.google.android.tts");

                    speaker = VariablenPublic.TextToSpeak;
                    speaker.SetLanguage(locale);

                }
                else
                {
                    VariablenPublic.TextToSpeak.Speak(toSpeak, QueueMode.Flush, null, null);
                }

            }
            catch
            {
                try
                {
                    // The notice is posted to the main looper so it shows on the UI thread even
                    // when Speak runs elsewhere; a failure to post is swallowed.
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

            // Any status other than Success leaves the text unspoken without a notice; Flush drops
            // anything still queued.
            if (status.Equals(OperationResult.Success))
            {
                VariablenPublic.TextToSpeak.Speak(toSpeak, QueueMode.Flush, null, null);

            }
        }

        public void SpeakStop()
        {
            try
            {
                // Throws if no engine exists yet, which the empty catch turns into a no-op.
                VariablenPublic.TextToSpeak.Stop();
            }
            catch
            {
                
            }


        }

    }
 




}
