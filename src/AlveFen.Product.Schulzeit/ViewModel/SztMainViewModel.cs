/*
 * Builds the single main-window view model. Its constructor fills seven named command sets,
 * observes the application controller's deploy context and sends a welcome entry to the "Pages"
 * list. As an observer of project contexts, Update forwards Show and Hide for a project to "Pages"
 * as SztProjectViewModel. Select makes that context the one the commands act on, and Changed
 * rebuilds the window title.
 */
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Schulzeit.Controller;
using System.Linq;

namespace AlveFen.Product.Schulzeit.ViewModel
{
    /// <summary>
    /// Hauptfenster: Befehlsgruppen und Seiten (Willkommen, je Projekt eine).
    /// </summary>
    public class SztMainViewModel : RichViewModel, IMvcObserver<SztProjectContext>
    {
        #region Constructor

        private static SztMainViewModel instance;

        protected SztMainViewModel()
        {
            Commands = new MvcCommandSets();
            SztProjectCommand.Register(Commands.Add("Document"));
            SztNavigateCommand.Register(Commands.Add("Navigate"));
            SztTaskCommand.Register(Commands.Add("Task"));
            SztVocabularyCommand.Register(Commands.Add("Vocabulary"));
            SztVocabularyTaskCommand.Register(Commands.Add("VocabularyTask"));
            SztMathTaskCommand.Register(Commands.Add("MathTask"));
            SztCommonCommand.Register(Commands.Add("Common"));

            // The window itself observes the deploy context, while the project in focus is kept
            // apart on Commands.MvcContext, which ProjectContext reads.
            MvcContext = SztAppController.GetInstance().DeployContext;
            Update<SztWelcomeViewModel>("Pages", SztAppController.GetInstance(), MvcObservableStatus.Show, null);
            RefreshTitle();
        }

        #endregion

        #region Properties

        public MvcCommandSets Commands { get; private set; }

        public MvcViewModel ActivePage { get; private set; }

        public SztProjectContext ProjectContext => Commands.MvcContext as SztProjectContext;

        #endregion

        #region Methods

        public static SztMainViewModel GetInstance()
        {
            // The instance is built lazily without a lock, so command registration and the welcome
            // page happen during the first call.
            if (instance == null)
            { instance = new SztMainViewModel(); }

            return instance;
        }

        public void ClosePage(MvcViewModel page)
        {
            // A project page is closed through its context, and in this class it leaves "Pages"
            // only in the Hide case of Update. Other pages are hidden at once by their observable.
            if (page is SztProjectViewModel projectPage)
            { projectPage.ProjectContext.Close(); }
            else
            { Update<MvcViewModel>("Pages", page.Observable, MvcObservableStatus.Hide, null); }
        }

        public void RefreshTitle()
        {
            var appName = SztAppController.GetInstance().AppName;
            // With AppName "Schulzeit" and FileName "a.szt" the title is "Schulzeit - a.szt".
            // Without an active context or without a project, it is the app name alone.
            AsDynamic.Title = ProjectContext?.Project == null ? appName : appName + " - " + ProjectContext.FileName;
        }

        void IMvcObserver<SztProjectContext>.Update(SztProjectContext observable, MvcObservableStatus status, object details)
        {
            switch (status)
            {
                case MvcObservableStatus.Show:
                    observable.AddObserver(this);
                    // Pages are keyed by the project, not by its context, which is why Activate
                    // looks them up by projectContext.Project.
                    Update<SztProjectViewModel>("Pages", observable.Project, status, details);
                    break;

                case MvcObservableStatus.Hide:
                    Update<SztProjectViewModel>("Pages", observable.Project, status, details);
                    if (ProjectContext == observable)
                    { Activate(null); }
                    break;

                case MvcObservableStatus.Select:
                    Activate(observable);
                    break;

                case MvcObservableStatus.Changed:
                    RefreshTitle();
                    break;
            }
        }

        private void Activate(SztProjectContext projectContext)
        {
            Commands.MvcContext = projectContext;
            // With a null context the predicate fails for every page, so ActivePage becomes null.
            ActivePage = GetChildren("Pages").FirstOrDefault(p => projectContext != null && p.Observable == projectContext.Project);
            NotifyField(nameof(ActivePage));
            RefreshTitle();
        }

        #endregion
    }
}
