/*
 * Eight document commands, keyed by string, act on SztProjectContext. DoCanExecute gates each key,
 * and DoExecute acts either on the current project context or on the static set of all open
 * contexts. New and Open each build a fresh context, while the other keys work on an existing one.
 */
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Schulzeit.Model;
using System.Linq;

namespace AlveFen.Product.Schulzeit.Controller
{
    public class SztProjectCommand : SztBaseCommand
    {
        #region Constructor

        public SztProjectCommand(string key) 
            : base(key)
        {
        }

        #endregion

        #region Register
        
        public static void Register(MvcCommandSet commandSet)
        {
            commandSet.Add(new SztProjectCommand("CmdDocumentNew"));
            commandSet.Add(new SztProjectCommand("CmdDocumentOpen"));
            commandSet.Add(new SztProjectCommand("CmdDocumentClose"));
            commandSet.Add(new SztProjectCommand("CmdDocumentCloseAll"));
            commandSet.Add(new SztProjectCommand("CmdDocumentSave"));
            commandSet.Add(new SztProjectCommand("CmdDocumentSaveAs"));
            commandSet.Add(new SztProjectCommand("CmdDocumentSaveAll"));
            commandSet.Add(new SztProjectCommand("CmdDocumentPrint"));
        }

        #endregion

        #region Commands

        protected override bool DoCanExecute()
        {
            // New and Open need no current project, so they pass here without one. Every other key
            // is refused when ProjectContext is null, which keeps the cases below from
            // dereferencing null.
            if (Key != "CmdDocumentNew" && Key != "CmdDocumentOpen" && ProjectContext == null)
            { return false; }

            switch (Key)
            {
                case "CmdDocumentNew": return true;
                case "CmdDocumentOpen": return UIMediator != null;
                case "CmdDocumentClose": return ProjectContext.IsActive;
                // Close all is offered only while more than one context is open; with a single
                // open document it yields false.
                case "CmdDocumentCloseAll": return SztProjectContext.ProjectContexts.Count() > 1;
                case "CmdDocumentSave": return ProjectContext.HaveChanges;
                case "CmdDocumentSaveAs": return ProjectContext.IsActive && UIMediator != null;
                // Save all needs at least one context that has changes and already has a file
                // path; a changed document with no path does not count.
                case "CmdDocumentSaveAll": return SztProjectContext.ProjectContexts.Where(ct => ct.HaveChanges && !string.IsNullOrEmpty(ct.FilePath)).Count() > 0;

                default:
                    // Any key without a case here is disabled.
                    return false;
            }
        }

        protected override void DoExecute()
        {
            switch (Key)
            {
                // Each new or opened document gets its own SztProjectContext instance.
                case "CmdDocumentNew": new SztProjectContext().New(); break;
                case "CmdDocumentOpen": new SztProjectContext().OpenFromFile(); break;
                case "CmdDocumentClose": ProjectContext.Close(); break;
                case "CmdDocumentCloseAll": SztProjectContext.CloseAll(); break;
                case "CmdDocumentSave": ProjectContext.Save(); break;
                case "CmdDocumentSaveAs": ProjectContext.SaveToFile(); break;
                case "CmdDocumentSaveAll": SztProjectContext.SaveAll(); break;
            }
        }

        #endregion
    }
}
