/*
 * Creates a new math task and starts it at once. DoCanExecute only requires a project context;
 * DoExecute clears the task selection, inserts a math task under the project, selects it, and then
 * queues navigation and start onto the UI.
 */
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Schulzeit.ViewModel;
using AlveFen.Product.Schulzeit.Model;

namespace AlveFen.Product.Schulzeit.Controller
{
    public class SztMathTaskCommand : SztBaseCommand
    {
        public const string CmdNewMathTask = "CmdNewMathTask";

        public SztMathTaskCommand(string key)
            : base(key)
        {
        }

        static public void Register(MvcCommandSet commandSet)
        {
            commandSet.Add(new SztMathTaskCommand(CmdNewMathTask));
        }

        protected override bool DoCanExecute()
        {
            if (ProjectContext == null)
                return false;

            switch (Key)
            {
                case CmdNewMathTask:
                    return true;

                default:
                    return false;
            }
        }

        protected override void DoExecute()
        {
            if(Key == CmdNewMathTask)
            {
                // Every selected task is cleared first, so only the new task ends up selected.
                ProjectContext.UnSelectAll(typeof(SztTask));
                ProjectContext.Select(ProjectContext.MetaSession.InsertReferenceInstance<SztMathTask>(ProjectContext.Project));
                // Both commands run in this order on the UI side, after the insertion and
                // selection above.
                DispatchUI(() =>
                {
                    CommandSet["Navigate"]["CmdNavigateToTask"].Execute(true);
                    CommandSet["Task"]["CmdStart"].Execute(true);
                });
            }
        }
    }
}
