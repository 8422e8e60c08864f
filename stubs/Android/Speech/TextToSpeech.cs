// Stand-in for the host: the text-to-speech engine (prints what it speaks); not part of the app.
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Stub;

namespace Android.Speech.Tts
{
    public enum OperationResult { Success = 0, Error = -1, Stopped = -2 }
    public enum QueueMode { Flush = 0, Add = 1 }
    public enum LanguageAvailableResult { Available = 0, CountryAvailable = 1, CountryVarAvailable = 2, MissingData = -1, NotSupported = -2 }

    /// <summary>
    /// Calls OnInit(Success) on the main loop after creation. Speaking is heard a moment later on the
    /// main loop and printed then ("[speech] text"); QueueMode.Flush, Stop or Shutdown drop what has not started yet.
    /// </summary>
    public class TextToSpeech : Java.Lang.Object
    {
        public interface IOnInitListener : Android.Runtime.IJavaObject
        {
            void OnInit(OperationResult status);
        }

        readonly object gate = new object();
        readonly Queue<string> pending = new Queue<string>();

        public TextToSpeech(Context context, IOnInitListener listener, string engine)
        {
            if (listener != null) Device.Post(() => listener.OnInit(OperationResult.Success));
        }

        public LanguageAvailableResult SetLanguage(Java.Util.Locale locale) => LanguageAvailableResult.CountryAvailable;

        public OperationResult Speak(string text, QueueMode queueMode, Bundle @params, string utteranceId)
        {
            if (text == null) return OperationResult.Error;
            lock (gate)
            {
                if (queueMode == QueueMode.Flush) pending.Clear();
                pending.Enqueue(text);
            }
            Device.Post(PlayNext);
            return OperationResult.Success;
        }

        void PlayNext()
        {
            string text;
            lock (gate)
            {
                if (pending.Count == 0) return;
                text = pending.Dequeue();
            }
            Device.Print("speech", text);
        }

        public OperationResult Stop()
        {
            lock (gate) pending.Clear();
            return OperationResult.Success;
        }

        public void Shutdown()
        {
            lock (gate) pending.Clear();
        }
    }
}
