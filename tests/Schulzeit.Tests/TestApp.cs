/*
 * Boots the real application controller once per test process, with a mediator in place of
 * dialogs, and gives tests helpers to reset state, run commands, read spoken text and poll. The
 * static constructor points configuration and the spoken-text log at a fresh temporary folder
 * before Startup runs. Tests queue answers and file paths on UI before the command that asks for
 * them and read Messages afterwards; Start closes open projects and clears all of it between
 * tests.
 */
using AlveFen.Common.App;
using AlveFen.Common.Mvc;
using AlveFen.Product.Schulzeit.Controller;
using AlveFen.Product.Schulzeit.ViewModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;

namespace AlveFen.Product.Schulzeit.Tests
{
    // Answers the program's dialogs from queues and keeps what it was shown.
    public class TestMediator : IUIMediator
    {
        /// <summary>
        /// Reads the program's own string resources from the controller's assembly, so expected
        /// texts match what the program shows.
        /// </summary>
        private static readonly ResourceManager strings = new ResourceManager("AlveFen.Product.Schulzeit.Strings", typeof(SztAppController).Assembly);

        public readonly Queue<bool?> Answers = new Queue<bool?>();   // true: yes, false: no, null: cancel
        public readonly Queue<string> Files = new Queue<string>();
        public readonly List<string> Messages = new List<string>();
        public bool Exited;

        public string ApplicationPath => AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// A key missing from the resources comes back as the key itself.
        /// </summary>
        public string GetResourceString(string key) => strings.GetString(key) ?? key;
        public string GetResourceString(string key, string defaultValue) => strings.GetString(key) ?? defaultValue;

        public bool ConfirmMessage(string caption, string text, MessageType type)
        {
            Messages.Add(text);
            // Dequeue throws on an empty queue, so every confirmation the program asks for needs a
            // queued answer.
            return Answers.Dequeue() == true;
        }

        public bool ConfirmMessage(string caption, string text, out bool cancel, MessageType type)
        {
            Messages.Add(text);
            var answer = Answers.Dequeue();
            // A null answer sets cancel and returns false.
            cancel = answer == null;
            return answer == true;
        }

        public void ShowMessage(string caption, string text, MessageType type) => Messages.Add(text);
        /// <summary>
        /// Both file dialogs take the next queued path; an empty queue gives null and false, as if
        /// the dialog was cancelled.
        /// </summary>
        public bool OpenFile(string filterName, string extension, out string filePath) => File(out filePath);
        public bool SaveFile(string filterName, string extension, out string filePath) => File(out filePath);
        public void ApplicationBringToFront() { }
        public void RefreshAll() { }
        public void ShowHelp() => Messages.Add(GetResourceString("Message_Help"));
        /// <summary>
        /// Records whether shutdown was allowed instead of ending the process.
        /// </summary>
        public void ApplicationExit() => Exited = CanExit();

        /// <summary>
        /// A public field, so a test can replace the shutdown check.
        /// </summary>
        public Func<bool> CanExit = () => SztAppController.GetInstance().CanShutdown();

        private bool File(out string filePath)
        {
            filePath = Files.Count > 0 ? Files.Dequeue() : null;
            return filePath != null;
        }
    }

    // The program as Program.Main joins it, with the test mediator in place of the window.
    public static class TestApp
    {
        public static readonly TestMediator UI = new TestMediator();
        /// <summary>
        /// A new folder per run keeps runs from sharing configuration or the spoken log.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "schulzeit-tests-" + Guid.NewGuid().ToString("N"));

        static TestApp()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
            Environment.SetEnvironmentVariable("SCHULZEIT_SPOKEN", FilePath("spoken.txt"));
            // Puts the folder three levels above the output directory first on PATH, with ':' as
            // separator, so a helper there is found before any installed one.
            Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../..")) + ":" + Environment.GetEnvironmentVariable("PATH"));
            var controller = SztAppController.GetInstance();
            // The mediator is set before Startup so that anything Startup shows already goes to
            // it.
            controller.UIMediator = UI;
            controller.Startup();
        }

        public static SztMainViewModel Main => SztMainViewModel.GetInstance();

        public static RichCommand Command(string set, string key) => Main.Commands[set][key];

        // A fresh start: no project open, no pending answers or messages.
        public static void Start()
        {
            // The contexts are copied first, since closing one may change ProjectContexts during
            // the loop.
            foreach (var context in SztProjectContext.ProjectContexts.ToList())
            {
                foreach (var task in context.Project.Tasks)
                    task.Stop();
                // Each close gets a queued false, so a confirmation asked while closing is
                // answered no instead of finding the queue empty.
                UI.Answers.Enqueue(false);
                context.Close();
            }

            UI.Answers.Clear();
            UI.Files.Clear();
            UI.Messages.Clear();
            // Deletes leftover spoken text; the returned lines are discarded.
            Spoken();
            UI.Exited = false;
        }

        public static SztProjectContext New()
        {
            Command("Document", "CmdDocumentNew").Execute();
            return SztProjectContext.SelectedProjectContext;
        }

        public static string FilePath(string name) => Path.Combine(Folder, name);

        // What the program has spoken since the last call (the espeak-ng helper logs it).
        public static string[] Spoken()
        {
            var spoken = File.Exists(FilePath("spoken.txt")) ? File.ReadAllLines(FilePath("spoken.txt")) : new string[0];
            File.Delete(FilePath("spoken.txt"));
            return spoken;
        }

        public static void WaitFor(Func<bool> condition, int seconds = 15)
        {
            // Polls every 50 ms and throws TimeoutException once the limit, 15 seconds by default,
            // has passed.
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("condition not reached");
                Thread.Sleep(50);
            }
        }
    }
}
