/*
 * Shares one System.Speech synthesizer across the application. GetInstance creates the wrapper on
 * first use, and Speak and SpeakAsync pass non-empty text to it. ResetInstance disposes the
 * synthesizer and drops the wrapper, so the next GetInstance starts afresh.
 */
using System.Speech.Synthesis;

namespace AlveFen.Product.Schulzeit.Model
{
    /// <summary>
    /// Die eine Sprachausgabe der Anwendung.
    /// </summary>
    public class SztSpeechSynthesizer
    {
        #region Constructor

        private static SztSpeechSynthesizer instance;

        private readonly SpeechSynthesizer synthesizer = new SpeechSynthesizer();

        protected SztSpeechSynthesizer()
        {
        }

        #endregion

        #region Methods

        public static SztSpeechSynthesizer GetInstance()
        {
            // GetInstance and ResetInstance lock the same type object, so creating the instance
            // never interleaves with disposing it.
            lock (typeof(SztSpeechSynthesizer))
            {
                if (instance == null)
                { instance = new SztSpeechSynthesizer(); }

                return instance;
            }
        }

        public static void ResetInstance()
        {
            lock (typeof(SztSpeechSynthesizer))
            {
                instance?.synthesizer.Dispose();
                instance = null;
            }
        }

        //Nichts (keine Antwort) wird nicht gesprochen
        public void Speak(string text)
        {
            // SpeechSynthesizer.Speak returns only once the text has been spoken, so this call
            // blocks its caller.
            if (!string.IsNullOrEmpty(text))
            { synthesizer.Speak(text); }
        }

        public void SpeakAsync(string text)
        {
            // SpeakAsync returns at once and queues the text behind any speech still playing.
            if (!string.IsNullOrEmpty(text))
            { synthesizer.SpeakAsync(text); }
        }

        #endregion
    }
}
