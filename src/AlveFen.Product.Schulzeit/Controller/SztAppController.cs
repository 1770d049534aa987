/*
 * Application controller that sets the app name, prefix, file extension, file version and
 * activation in Initialize. Startup creates the main view model and wires recent documents to open
 * files into new project contexts. Shutdown is allowed only if every project context closes.
 * Command-line arguments ending in the app's file extension are opened as documents. GetInstance
 * creates the instance on its first call and keeps it in the base class field.
 */
using AlveFen.Common.App;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Schulzeit.Model;
using AlveFen.Product.Schulzeit.ViewModel;
using System;

namespace AlveFen.Product.Schulzeit.Controller
{
    /// <summary>
    /// Editor-Application-Controller.
    /// </summary>
    public class SztAppController : AppController
    {
        #region Constructor

        protected SztAppController()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Exposes the base MVC context under a public name.
        /// </summary>
        public MvcContext DeployContext
        {
            get { return base.MvcContext; }
        }

        protected override string PrivateKey
        {
            get { return "YOUR-PRIVATE-KEY"; }
        }

        #endregion

        #region Methods

        //logicher Singleton (Instanz im Basisobjekt!)
        public static SztAppController GetInstance()
        {
            if (instance == null)
            { instance = new SztAppController(); }

            if (!instance.GetType().IsAssignableFrom(typeof(SztAppController)))
            { throw new ApplicationException("Invalid AppObject-Instance!"); }

            return (SztAppController)instance;
        }

        public override void Startup()
        {
            // Activation is switched to freeware before the base startup runs.
            Activation.ActivateAsFreeware();

            base.Startup();

            SztMainViewModel.GetInstance();
            // Each recent-document entry opens through a new project context for its file.
            RecentDocuments.GetInstance().Initialize(s => new SztProjectContext().OpenFromFile(s));
        }

        //Anwendung zum Beenden
        public override bool CanShutdown()
        {
            // Shutdown may go ahead only when CloseAll reports that every context was closed.
            return SztProjectContext.CloseAll();
        }
        
        //Anwendung wird beendet
        public override void Shutdown()
        {
            RecentDocuments.GetInstance().Finish();
            // The speech synthesizer instance is reset before the base shutdown runs.
            SztSpeechSynthesizer.ResetInstance();
            base.Shutdown();
        }

        public override bool ExecuteCommandLineArgs(string[] parameter)
        {
            // Keeps the base handling's result, and any matching file argument forces it to true.
            var execute = base.ExecuteCommandLineArgs(parameter);

            foreach (var param in parameter)
            {
                // With extension "szt", an argument such as "lesson.szt" matches; each match makes
                // sure the main view model exists and then opens its own context.
                if (param.EndsWith("." + GetInstance().AppFileExtension))
                {
                    SztMainViewModel.GetInstance();
                    new SztProjectContext().OpenFromFile(param);
                    execute = true;
                }
            }

            // Brings the application window forward whether or not a file was opened.
            if (UIMediator != null)
            { UIMediator.ApplicationBringToFront(); }

            return execute;
        }

        protected override void Initialize()
        {
            // These values are assigned before base.Initialize is called; Activation takes its key
            // from the PrivateKey override above.
            AppName = "SCHULzeit";
            AppPrefix = "Szt";
            AppFileExtension = "szt";
            AppFileVersion = new Version("1.2");
            Activation = new AppActivation(PrivateKey, null, 2016, 2019);

            base.Initialize();
        }

        #endregion
    }
}
