/*
 * Task commands delete, start, stop and solve the tasks found in the project context's selection.
 * DoCanExecute checks the state of the selected task (running, finished, current item), and
 * DoExecute then acts on the same selection. The execute branches do not repeat those checks.
 */
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Schulzeit.Model;
using System.Linq;

namespace AlveFen.Product.Schulzeit.Controller
{
    public class SztTaskCommand : SztBaseCommand
    {
        #region Constructor

        public SztTaskCommand(string key) 
            : base(key)
        {
        }

        #endregion

        #region Register

        public const string CmdSolve = "CmdSolve";

        public static void Register(MvcCommandSet commandSet)
        {
            commandSet.Add(new SztTaskCommand("CmdDelete"));
            commandSet.Add(new SztTaskCommand("CmdStart"));
            commandSet.Add(new SztTaskCommand("CmdStop"));
            commandSet.Add(new SztTaskCommand(CmdSolve));
        }

        #endregion

        #region Commands

        protected override bool DoCanExecute()
        {
            if (ProjectContext == null)
            { return false; }

            switch (Key)
            {
                // Delete needs at least one selected task; several may be selected at once.
                case "CmdDelete": return !ProjectContext.Selected.IsEmpty<SztTask>();
                // Start needs a selected task that is neither running nor finished, while Stop
                // below needs one that is running.
                case "CmdStart": var taskToStart = ProjectContext.Selected.SelectSingle<SztTask>(); return taskToStart != null && !taskToStart.IsRunning && !taskToStart.IsFinished;
                case "CmdStop": var taskToStop = ProjectContext.Selected.SelectSingle<SztTask>(); return taskToStop != null && taskToStop.IsRunning;
                // Solve looks past the task to its current item, which must exist and must not be
                // finished yet.
                case CmdSolve: var currentItem = ProjectContext.Selected.SelectSingle<SztTask>()?.CurrentItem; return currentItem != null && !currentItem.IsFinished;

                default:
                    return false;
            }
        }

        protected override void DoExecute()
        {
            switch (Key)
            {
                case "CmdDelete":
                    // Tasks are deleted only after the user confirms through AskDeleteEntry with
                    // the tasks label.
                    if (AskDeleteEntry("Label_Tasks"))
                    {
                        // ToList copies the selection first, so the loop does not enumerate the
                        // live selection while Delete runs.
                        foreach (var task in ProjectContext.Selected.Select<SztTask>().ToList())
                        { task.Delete(); }
                    }
                    break;

                // There is no null check here; this relies on DoCanExecute having found a selected
                // task.
                case "CmdStart": ProjectContext.Selected.SelectSingle<SztTask>().Start(); break;
                case "CmdStop": ProjectContext.Selected.SelectSingle<SztTask>().Stop(); break;

                case CmdSolve:
                    var currentItem = ProjectContext.Selected.SelectSingle<SztTask>().CurrentItem;
                    currentItem?.Solve(); 
                    break;
            }
        }

        #endregion
    }
}
