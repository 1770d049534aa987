using AlveFen.Common.App;
using AlveFen.Product.Schulzeit.Controller;
using AlveFen.Product.Schulzeit.Model;
using AlveFen.Product.Schulzeit.ViewModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using static AlveFen.Product.Schulzeit.Tests.TestApp;

namespace AlveFen.Product.Schulzeit.Tests
{
    /// <summary>
    /// Saving and opening project files through the document commands. Every file dialog is
    /// answered from UI.Files, and every question is answered from UI.Answers.
    /// </summary>
    public class ProjectFileTests
    {
        // Two tasks with an item each, a changed option and three words.
        public static SztProjectContext Filled()
        {
            // Also used by TaskTests. ItemCount 5 lets a reopened file show that options were
            // written and read back.
            var context = New();
            var session = context.MetaSession;
            session.SetValue(context.Project.MathOptions, "ItemCount", 5);
            foreach (var word in new[] { "Haus", "Baum", "Hund" })
            {
                // The words are inserted in order, and after reopening the file the test expects
                // Haus, Baum, Hund in that same order.
                var item = session.InsertReferenceInstance<SztVocabularyItem>(context.Project.Vocabulary);
                session.SetValue(item, "Value", word);
                session.SetValue(item, "Sentence", "Der " + word + " ist groß.");
            }
            // Each task gets exactly one item, because the reopen check uses Single() on the items
            // of each task type.
            session.InsertReferenceInstance<SztMathTask>(context.Project).InsertItem();
            session.InsertReferenceInstance<SztVocabularyTask>(context.Project).InsertItem();
            return context;
        }

        public static SztProjectContext SaveAs(SztProjectContext context, string name)
        {
            // The path has to be queued before the command runs, because the save dialog dequeues
            // it. The context argument is only passed through to the return value; the command is
            // not given it.
            UI.Files.Enqueue(FilePath(name));
            Command("Document", "CmdDocumentSaveAs").Execute();
            return context;
        }

        private static SztProjectContext Open(string name)
        {
            UI.Files.Enqueue(FilePath(name));
            Command("Document", "CmdDocumentOpen").Execute();
            // This is either the newly opened project or an already open one that is now selected
            // again.
            return SztProjectContext.SelectedProjectContext;
        }

        [Fact]
        public void SaveAsWritesEverythingAndOpenShowsItAsSaved()
        {
            Start();
            var context = Filled();
            context.Project.Vocabulary.Items.Last().MissSpellings.AddRange(new[] { "Hunt", "Hundt" });
            SaveAs(context, "round.szt");

            Assert.Equal("round.szt", context.FileName);
            Assert.Equal("round.szt", Main.ActivePage["Title"]);
            Assert.False(context.HaveChanges);
            // The file must hold exactly one processing instruction, and it names the format and
            // version.
            var format = XDocument.Load(FilePath("round.szt")).Nodes().OfType<XProcessingInstruction>().Single();
            Assert.Equal("format=\"szt\" version=\"1.2\"", format.Data);

            // Closing first makes Open read the file into a new context. If the project were still
            // open, Open would only select it again.
            Command("Document", "CmdDocumentClose").Execute();
            var opened = Open("round.szt");

            Assert.NotSame(context, opened);
            Assert.Equal(5, opened.Project.MathOptions.ItemCount);
            Assert.Equal(new[] { "Haus", "Baum", "Hund" }, opened.Project.Vocabulary.Items.Select(i => i.Value));
            Assert.Equal(new[] { "Hunt", "Hundt" }, opened.Project.Vocabulary.Items.Last().MissSpellings);
            Assert.IsType<SztMathTaskItem>(opened.Project.Tasks.OfType<SztMathTask>().Single().Items.Single());
            Assert.IsType<SztVocabularyTaskItem>(opened.Project.Tasks.OfType<SztVocabularyTask>().Single().Items.Single());
            Assert.False(opened.HaveChanges);
            Assert.Equal(FilePath("round.szt"), RecentDocuments.GetInstance().Items.First());

            SaveAs(opened, "again.szt");
            // Loading a file and saving it again must produce identical text, so nothing is lost
            // or reordered on the way through.
            Assert.Equal(File.ReadAllText(FilePath("round.szt")), File.ReadAllText(FilePath("again.szt")));
        }

        [Fact]
        public void SaveIsEnabledByChangesAndNeedsAFile()
        {
            Start();
            var context = New();
            var save = Command("Document", "CmdDocumentSave");
            // Save is enabled on a new project, but with no file name it only reports a message.
            Assert.True(save.CanExecute());
            save.Execute();
            Assert.Equal("Unknown Filename!", UI.Messages.Single());

            SaveAs(context, "save.szt");
            // A SaveAs leaves nothing unsaved, so Save is disabled until the next change.
            Assert.False(save.CanExecute());

            context.MetaSession.SetValue(context.Project, "FirstName", "Anna");
            Assert.True(context.HaveChanges);
            save.Execute();
            Assert.False(context.HaveChanges);
            Assert.Contains("FirstName=\"Anna\"", File.ReadAllText(FilePath("save.szt")));
        }

        [Fact]
        public void SaveAllSavesEveryChangedProjectWithAFile()
        {
            Start();
            var first = SaveAs(New(), "all1.szt");
            var second = SaveAs(New(), "all2.szt");
            first.MetaSession.SetValue(first.Project, "Age", 8);
            second.MetaSession.SetValue(second.Project, "Age", 9);

            Command("Document", "CmdDocumentSaveAll").Execute();

            Assert.False(first.HaveChanges || second.HaveChanges);
            Assert.Contains("Age=\"9\"", File.ReadAllText(FilePath("all2.szt")));
        }

        [Fact]
        public void OpenSelectsAnOpenFileAndRefusesOtherFormats()
        {
            Start();
            var context = SaveAs(New(), "twice.szt");
            // The second project takes the selection, so Open has to find the earlier one by its
            // path rather than load it again.
            New();
            Assert.Same(context, Open("twice.szt"));
            Assert.Equal(2, SztProjectContext.ProjectContexts.Count());

            // This file has the project extension but holds a vocabulary package, so Open refuses
            // it with a message naming the file.
            context.ExportDetailsToFile(FilePath("words.szt"), context.MetaSession.CreateInstance<SztVocabularyPackage>(context));
            File.WriteAllText(FilePath("text.szt"), "no xml");
            Open("words.szt");
            Assert.Contains(FilePath("words.szt"), UI.Messages.Last());
            Open("text.szt");
            // Plain text is refused as well. That gives one message per refused file, and neither
            // refusal adds a project.
            Assert.Equal(2, UI.Messages.Count);
            Assert.Equal(2, SztProjectContext.ProjectContexts.Count());
        }

        [Fact]
        public void CommandLineOpensProjectAndRecentDocumentsSurviveRestart()
        {
            Start();
            SaveAs(New(), "line.szt");
            // Start closes every project, so the command line has to load the file from disk.
            Start();

            Assert.True(SztAppController.GetInstance().ExecuteCommandLineArgs(new[] { FilePath("line.szt") }));
            Assert.Equal("line.szt", SztProjectContext.SelectedProjectContext.FileName);

            Start();
            // Shutdown followed by Startup has to keep the recent documents list.
            SztAppController.GetInstance().Shutdown();
            SztAppController.GetInstance().Startup();
            Assert.Equal(FilePath("line.szt"), RecentDocuments.GetInstance().Items.First());
            RecentDocuments.GetInstance().Open(FilePath("line.szt"));
            Assert.Equal("line.szt", SztProjectContext.SelectedProjectContext.FileName);
        }

        [Fact]
        public void ClosingAsksToSaveAndCancelKeepsTheProject()
        {
            Start();
            var context = SaveAs(New(), "close.szt");
            var other = New();
            Assert.True(Command("Document", "CmdDocumentCloseAll").CanExecute());
            context.MetaSession.SetValue(context.Project, "LastName", "Berg");

            // CloseAll asks about both projects. Yes saves the changed one, and cancel keeps the
            // other one open.
            UI.Answers.Enqueue(true);
            UI.Answers.Enqueue(null);
            Command("Document", "CmdDocumentCloseAll").Execute();
            Assert.Contains("LastName=\"Berg\"", File.ReadAllText(FilePath("close.szt")));
            Assert.Same(other, SztProjectContext.ProjectContexts.Single());

            // No lets shutdown go ahead without saving the remaining project.
            UI.Answers.Enqueue(false);
            Assert.True(SztAppController.GetInstance().CanShutdown());
            Assert.Empty(SztProjectContext.ProjectContexts);
        }
    }
}
