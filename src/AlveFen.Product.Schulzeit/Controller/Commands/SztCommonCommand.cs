/*
 * Handles the generic page and application commands: closing a page, undo, redo, apply, help and
 * exit. Register adds one instance per key. DoCanExecute decides availability and DoExecute
 * performs the action, both branching on Key. Undo and redo act on the project context's undo
 * manager and refresh every view afterwards, while page closing goes through the main view model.
 */
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Schulzeit.ViewModel;

namespace AlveFen.Product.Schulzeit.Controller
{
    public class SztCommonCommand : SztBaseCommand
    {
        public const string CmdPageClose = "CmdPageClose";

        public SztCommonCommand(string key)
            : base(key)
        {
        }

        public MvcViewModel Page => TargetObject as MvcViewModel;


        /// <summary>
        /// All six keys registered below appear here, so none of these commands receives an undo
        /// manager from the base class.
        /// </summary>
        public override UndoManager UndoManager
        {
            get
            {
                if (Key == CmdPageClose || Key == "CmdUndo" || Key == "CmdRedo" || Key == "CmdApply" || Key == "CmdHelp" || Key == "CmdExit")
                    return null;
                else
                    return base.UndoManager;
            }
        }

        /// <summary>
        /// Reads the navigation of the visible project page; null when there is no MVC context or
        /// no such page is visible.
        /// </summary>
        public MvcViewModelNavigation Navigation
        {
            get
            {
                if (MvcContext != null)
                {
                    SztProjectViewModel projectPage = MvcContext.Visible.SelectSingle<SztProjectViewModel>();

                    if (projectPage != null)
                        return projectPage.Navigation;
                }

                return null;
            }
        }

        static public void Register(MvcCommandSet commandSet)
        {
            commandSet.Add(new SztCommonCommand(CmdPageClose));
            commandSet.Add(new SztCommonCommand("CmdUndo"));
            commandSet.Add(new SztCommonCommand("CmdRedo"));
            commandSet.Add(new SztCommonCommand("CmdApply"));
            commandSet.Add(new SztCommonCommand("CmdHelp"));
            commandSet.Add(new SztCommonCommand("CmdExit"));
        }

        /// <summary>
        /// Help and exit are always available, page close needs a view model as target, and every
        /// other key first requires a project context.
        /// </summary>
        protected override bool DoCanExecute()
        {
            if (Key == "CmdHelp" || Key == "CmdExit")
                return true;

            if (Key == CmdPageClose)
                return TargetObject is MvcViewModel;

            if (ProjectContext == null)
                return false;

            switch (Key)
            {
                case "CmdUndo":
                    // Enabled only while the undo history has a step to take back; redo mirrors
                    // this with the redo history.
                    return ProjectContext.UndoManager.HaveUndo();
                case "CmdRedo":
                    return ProjectContext.UndoManager.HaveRedo();
                case "CmdApply":
                    return true;

                default:
                    return false;
            }
        }

        protected override void DoExecute()
        {
            if (Key == CmdPageClose)
            {
                SztMainViewModel.GetInstance().ClosePage(TargetObject as MvcViewModel);
            }
            else if (Key == "CmdUndo")
            {
                ProjectContext.UndoManager.ExecuteUndo();
                SztAppController.GetInstance().UIMediator.RefreshAll();
            }
            else if (Key == "CmdRedo")
            {
                ProjectContext.UndoManager.ExecuteRedo();
                SztAppController.GetInstance().UIMediator.RefreshAll();
            }
            else if (Key == "CmdHelp")
            {
                UIMediator.ShowHelp();
            }
            else if (Key == "CmdExit")
            {
                UIMediator.ApplicationExit();
            }
        }
    }
}
