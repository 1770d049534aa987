// Stand-in for the maker's application layer (AlveFen.Common.App): the controller base, activation,
// the UI mediator interface, recent documents, online content and progress. Written from the callers
// in src/; the real framework cannot be had.
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Mvc;
using AlveFen.FFrx.Threading;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace AlveFen.Common.App
{
    public enum MessageType { Information, Question, Exclamation, Error }

    public interface IUIMediator
    {
        string ApplicationPath { get; }
        string GetResourceString(string key);
        string GetResourceString(string key, string defaultValue);
        bool ConfirmMessage(string caption, string text, MessageType type);
        bool ConfirmMessage(string caption, string text, out bool cancel, MessageType type);
        void ShowMessage(string caption, string text, MessageType type);
        bool OpenFile(string filterName, string extension, out string filePath);
        bool SaveFile(string filterName, string extension, out string filePath);
        void ApplicationBringToFront();
        void RefreshAll();
        void ShowHelp();
        void ApplicationExit();
    }

    public abstract class AppController
    {
        protected static AppController instance;

        protected AppController()
        {
            Initialize();
        }

        public static AppController GetInstance() => instance;

        public string AppName { get; protected set; }
        public string AppPrefix { get; protected set; }
        public string AppFileExtension { get; protected set; }
        public Version AppFileVersion { get; protected set; }
        public AppActivation Activation { get; protected set; }
        public MetaSession MetaSession { get; private set; }
        public IUIMediator UIMediator { get; set; }

        // The maker's homepage: the appSettings key "Homepage".
        public string Homepage { get; set; }

        protected MvcContext MvcContext { get; private set; }

        protected abstract string PrivateKey { get; }

        protected virtual void Initialize()
        {
            MetaSession = new MetaSession();
            MvcContext = new MvcContext(MetaSession);
            Homepage = ConfigurationManager.AppSettings["Homepage"];
        }

        // The window's thread becomes the one the observers run on.
        public virtual void Startup()
        {
            UIDispatcher.GetInstance().Target = UIMediator as ISynchronizeInvoke;
        }

        public virtual bool CanShutdown() => true;

        public virtual void Shutdown()
        {
            UIDispatcher.GetInstance().Target = null;
        }

        public virtual bool ExecuteCommandLineArgs(string[] parameter) => false;

        // A type name less the application prefix, for a file extension.
        public string CleanName(string name)
        {
            return (name.StartsWith(AppPrefix) ? name.Substring(AppPrefix.Length) : name).ToLowerInvariant();
        }
    }

    // Records how the program runs; it adds no check and makes no key.
    public class AppActivation
    {
        public AppActivation(string privateKey, object license, int firstYear, int lastYear)
        {
            Years = $"{firstYear}-{lastYear}";
        }

        public string Years { get; }

        public bool IsFreeware { get; private set; }

        public void ActivateAsFreeware()
        {
            IsFreeware = true;
        }
    }

    public class LanguageViewModel
    {
        private static readonly LanguageViewModel instance = new LanguageViewModel();

        public static LanguageViewModel GetInstance() => instance;
    }

    // The recently used files, newest first, kept in the user's application-data folder.
    public class RecentDocuments
    {
        private const int Count = 10;
        private static readonly RecentDocuments instance = new RecentDocuments();
        private Action<string> open;

        public static RecentDocuments GetInstance() => instance;

        public BindingList<string> Items { get; } = new BindingList<string>();

        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                                       AppController.GetInstance().AppName, "RecentDocuments.txt");

        public void Initialize(Action<string> open)
        {
            this.open = open;
            Items.Clear();
            if (File.Exists(FilePath))
            {
                foreach (var path in File.ReadAllLines(FilePath).Where(l => l.Length > 0))
                    Items.Add(path);
            }
        }

        public void Add(string path)
        {
            Items.Remove(path);
            Items.Insert(0, path);
            while (Items.Count > Count)
                Items.RemoveAt(Count);
        }

        public void Open(string path) => open?.Invoke(path);

        public void Finish()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, Items);
        }
    }

    public static class ProductService
    {
        // The text at the url (GET, or POST of postData where there is some); throws on failure.
        public static string RequestOnlineContent(string url, string postData, bool useProxy, int timeout)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = timeout;
            request.Proxy = useProxy ? WebRequest.DefaultWebProxy : null;

            if (!string.IsNullOrEmpty(postData))
            {
                var data = Encoding.UTF8.GetBytes(postData);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (var stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
            }

            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }

    // Around a long step: says what it does while it runs (trace).
    public class ProgressExecution : IDisposable
    {
        private readonly string text;

        public ProgressExecution(string resourceKey, string[] args)
        {
            var format = AppController.GetInstance().UIMediator?.GetResourceString(resourceKey, resourceKey) ?? resourceKey;
            text = string.Format(format, args);
            Trace.WriteLine(text);
        }

        public void Dispose() => Trace.WriteLine(text + " - fertig");
    }
}

namespace AlveFen.FFrx.Diagnostics
{
    // Times a step and writes it to the trace.
    public class BenchmarkExecution : IDisposable
    {
        private readonly Stopwatch watch = Stopwatch.StartNew();
        private readonly string text;

        public BenchmarkExecution(object obj, string text)
        {
            this.text = obj.GetType().Name + text;
        }

        public void Dispose() => Trace.WriteLine($"{text}: {watch.ElapsedMilliseconds} ms");
    }
}

namespace AlveFen.FFrx.Threading
{
    // Runs actions on the window's thread; inline where there is no window (tests).
    public class UIDispatcher
    {
        private static readonly UIDispatcher instance = new UIDispatcher();

        public static UIDispatcher GetInstance() => instance;

        public ISynchronizeInvoke Target { get; set; }

        public void Invoke(Action action, bool async)
        {
            var target = Target;
            if (target == null)
                action();
            else if (async)
                target.BeginInvoke(action, null);
            else if (target.InvokeRequired)
                target.Invoke(action, null);
            else
                action();
        }

        public void InvokeSilent(Action action, bool async)
        {
            try
            {
                Invoke(() =>
                {
                    try { action(); }
                    catch (Exception e) { Trace.WriteLine(e); }
                }, async);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e);
            }
        }
    }
}
