// Stand-in for System.Speech.Synthesis (not on Mono): hands the text to espeak-ng with a German voice.
// Where espeak-ng is missing, it says nothing. Speak waits for the speech, SpeakAsync does not.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace System.Speech.Synthesis
{
    public sealed class SpeechSynthesizer : IDisposable
    {
        private readonly List<Process> running = new List<Process>();

        public void Speak(string textToSpeak)
        {
            Start(textToSpeak)?.WaitForExit();
        }

        /// <summary>
        /// Here SpeakAsync returns nothing and starts a new process for each call, so calls can
        /// overlap. System.Speech instead returns a Prompt and queues the prompts.
        /// </summary>
        public void SpeakAsync(string textToSpeak)
        {
            Start(textToSpeak);
        }

        private Process Start(string text)
        {
            var info = new ProcessStartInfo("espeak-ng", "-v de")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };

            try
            {
                var process = Process.Start(info);
                process.StandardInput.WriteLine(text);
                process.StandardInput.Close();
                lock (running)
                {
                    running.RemoveAll(p => p.HasExited);
                    running.Add(process);
                }
                return process;
            }
            catch (Win32Exception)
            {
                return null;
            }
        }

        public void Dispose()
        {
            lock (running)
            {
                foreach (var process in running)
                {
                    if (!process.HasExited)
                        process.Kill();
                }
                running.Clear();
            }
        }
    }
}
