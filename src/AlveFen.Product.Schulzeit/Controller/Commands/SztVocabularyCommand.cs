/*
 * Vocabulary commands edit the project's word list: adding and deleting words, importing a package
 * from a file or a download, and exporting one to a file. A new item is inserted through the meta
 * session as a reference in ProjectContext.Project.Vocabulary. Import and download only return a
 * package when they succeed, and its content is then copied into the vocabulary.
 */
using AlveFen.Common.App;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Schulzeit.Model;
using System.Linq;

namespace AlveFen.Product.Schulzeit.Controller
{
    public class SztVocabularyCommand : SztBaseCommand
    {
        #region Constructor

        public SztVocabularyCommand(string key) 
            : base(key)
        {
        }
        #endregion

        #region Register

        public const string CmdNewItem = "CmdNewItem";
        public const string CmdDeleteItem = "CmdDeleteItem";

        public static void Register(MvcCommandSet commandSet)
        {
            commandSet.Add(new SztVocabularyCommand(CmdNewItem));
            commandSet.Add(new SztVocabularyCommand(CmdDeleteItem));
            commandSet.Add(new SztVocabularyCommand("CmdImport"));
            commandSet.Add(new SztVocabularyCommand("CmdExport"));
            commandSet.Add(new SztVocabularyCommand("CmdDownload"));
        }

        #endregion

        #region Commands

        protected override bool DoCanExecute()
        {
            // Without a project context every key is disabled; with one, only delete depends on
            // state.
            if (ProjectContext == null)
            { return false; }

            switch (Key)
            {
                case CmdNewItem: return true;
                // Delete needs at least one selected vocabulary item.
                case CmdDeleteItem: return !ProjectContext.Selected.IsEmpty<SztVocabularyItem>();
                case "CmdImport": return true;
                case "CmdExport": return true;
                case "CmdDownload": return true;

                default:
                    return false;
            }
        }

        protected override void DoExecute()
        {
            switch (Key)
            {
                case CmdNewItem:
                    // Inserts a new item referenced by the vocabulary and selects it right away.
                    ProjectContext.Select(
                        ProjectContext.MetaSession.InsertReferenceInstance<SztVocabularyItem>(
                        ProjectContext.Project.Vocabulary));

                    break;

                case CmdDeleteItem:
                    if (AskDeleteEntry("Label_Vocabulary_Words"))
                    {
                        // ToList copies the selection before the loop, so deleting items does not
                        // change the sequence being walked.
                        foreach (var item in ProjectContext.Selected.Select<SztVocabularyItem>().ToList())
                        { item.Delete(); }
                    }

                    break;

                case "CmdImport":
                    // The out package is used only when the import returns true; otherwise the
                    // vocabulary stays untouched.
                    if (ProjectContext.ImportDetailsFromFile(ProjectContext, out SztVocabularyPackage importedPackage))
                    { importedPackage.CopyTo(ProjectContext.Project.Vocabulary); }
                    break;

                case "CmdExport":
                    // Export builds a package in the context, copies the current vocabulary into
                    // it, and hands it to the file export.
                    var package = ProjectContext.MetaSession.CreateInstance<SztVocabularyPackage>(ProjectContext);
                    package.InsertCopyFrom(ProjectContext.Project.Vocabulary);
                    ProjectContext.ExportDetailsToFile(package);
                    break;

                case "CmdDownload":
                    var ui = AppController.GetInstance().UIMediator;
                    var caption = ui.GetResourceString("Label_Vocabulary");
                    var message = ui.GetResourceString("Message_Vocabulary_Download");
                    // Download asks the user first; declining returns without changing the
                    // vocabulary.
                    if (!ui.ConfirmMessage(caption, message, MessageType.Question)) { return; }

                    // As with import, the package is copied in only when the download reports
                    // success.
                    if (ProjectContext.DownloadDetails(ProjectContext, out SztVocabularyPackage downloadedPackage))
                    { downloadedPackage.CopyTo(ProjectContext.Project.Vocabulary); }
                    break;
            }
        }

        #endregion
    }
}
