/*
 * Drives the project page through its commands and view models, as a user would, and checks the
 * model underneath: navigation between views, option init values and edits, vocabulary editing,
 * export, import, download, and undo and redo. Every test first calls Start and then works on the
 * page that Page reads from Main.ActivePage, so the helpers below only make sense once a project
 * is open. Confirmations and file choices are given ahead of the command that asks for them, by
 * queueing them on UI.Answers and UI.Files.
 */
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Schulzeit.Controller;
using AlveFen.Product.Schulzeit.Model;
using AlveFen.Product.Schulzeit.ViewModel;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;
using static AlveFen.Product.Schulzeit.Tests.TestApp;

namespace AlveFen.Product.Schulzeit.Tests
{
    public class OptionsVocabularyTests
    {
        /// <summary>
        /// The cast is direct, so it throws InvalidCastException where the active page is of
        /// another type.
        /// </summary>
        private static SztProjectViewModel Page => (SztProjectViewModel)Main.ActivePage;

        private static void Navigate(string key) => Command("Navigate", key).Execute();

        /// <summary>
        /// Single throws unless the page has exactly one Vocabulary child, and the view model is
        /// looked up again on each use rather than held.
        /// </summary>
        private static MvcViewModel Words => Page.GetChildren("Vocabulary").Single();

        [Fact]
        public void NavigationShowsTheCheckedViewAndGoesBack()
        {
            Start();
            New();
            // A new project has no selected task and nothing to go back to, so neither command can
            // run yet.
            Assert.False(Command("Navigate", "CmdNavigateToTask").CanExecute());
            Assert.False(Command("Navigate", "CmdNavigateBack").CanExecute());

            Navigate("CmdNavigateToOptions");
            Assert.IsType<SztOptionsViewModel>(Page.Navigation.Current);
            // The command of the current view is shown checked and is disabled, so it cannot
            // navigate to itself.
            Assert.True(Command("Navigate", "CmdNavigateToOptions").IsChecked);
            Assert.False(Command("Navigate", "CmdNavigateToOptions").CanExecute());

            Navigate("CmdNavigateToVocabulary");
            Assert.IsType<SztVocabularyViewModel>(Page.Navigation.Current);
            // Back returns to the view shown before Vocabulary, here Options.
            Navigate("CmdNavigateBack");
            Assert.IsType<SztOptionsViewModel>(Page.Navigation.Current);

            var context = SztProjectContext.SelectedProjectContext;
            // Selecting a freshly inserted task is what lets CmdNavigateToTask run.
            context.Select(context.MetaSession.InsertReferenceInstance<SztMathTask>(context.Project));
            Navigate("CmdNavigateToTask");
            Assert.IsType<SztTaskViewModel>(Page.Navigation.Current);
        }

        [Fact]
        public void OptionsStartWithInitValuesAndAreEditedThroughTheView()
        {
            Start();
            var project = New().Project;
            var math = project.MathOptions;
            // Init values of a new project, in the order of the second array: item count,
            // duration, the four operation switches, the four maximum values and the two carrying
            // switches.
            Assert.Equal(new object[] { 20, 20, true, true, true, true, 100, 100, 100, 100, false, false },
                new object[] { math.ItemCount, math.DurationPerItem, math.SummationActive, math.SubtractionActive, math.MultiplicationActive, math.DivisionActive,
                               math.SummationMaxValue, math.SubtractionMaxValue, math.MultiplicationMaxValue, math.DivisionMaxValue, math.SummationCarrying, math.SubtractionCarrying });
            Assert.Equal(Enumerable.Range(1, 9), math.DivisionSeries);
            Assert.Equal(20, project.VocabularyOptions.DurationPerItem);

            var options = Page.GetChildren("Options").Single();
            options["FirstName"] = "Lena";
            options["Gender"] = SztGender.Famale;
            // Series are edited as text: "3, 1, 3, x" is read as 1 and 3, with the duplicate 3 and
            // the non-number x dropped and the rest in ascending order, as the asserts below show.
            options.GetChildren("MathOptions").Single()["MultiplicationSeries"] = "3, 1, 3, x";
            // The count is given as the string "7" and ends up as the int 7, so the view converts
            // text to the property type.
            options.GetChildren("VocabularyOptions").Single()["ItemCount"] = "7";

            Assert.Equal("Lena", project.FirstName);
            Assert.Equal(SztGender.Famale, project.Gender);
            Assert.Equal(new[] { 1, 3 }, math.MultiplicationSeries);
            // The view gives the cleaned series back in the same comma form.
            Assert.Equal("1, 3", options.GetChildren("MathOptions").Single()["MultiplicationSeries"]);
            Assert.Equal(7, project.VocabularyOptions.ItemCount);
        }

        [Fact]
        public void NewWordIsEditedTrimmedAndDeletedOnlyWhenConfirmed()
        {
            Start();
            var context = New();
            // CmdNewItem both inserts the word into the project vocabulary and selects it.
            Command("Vocabulary", "CmdNewItem").Execute();
            var item = context.Selected.SelectSingle<SztVocabularyItem>();
            Assert.Same(item, context.Project.Vocabulary.Items.Single());

            var row = Words.GetChildren("Items").Single();
            // Leading and trailing spaces are trimmed from both text fields, and inner spaces are
            // kept.
            row["Value"] = "  Katze ";
            row["Sentence"] = " Die Katze schläft. ";
            row["Active"] = false;
            Assert.Equal(new object[] { "Katze", "Die Katze schläft.", false }, new object[] { item.Value, item.Sentence, item.Active });

            // Delete asks first: a false answer leaves the word in place, and a true one removes
            // it from the model and from the view rows.
            UI.Answers.Enqueue(false);
            Command("Vocabulary", "CmdDeleteItem").Execute();
            Assert.Single(context.Project.Vocabulary.Items);

            UI.Answers.Enqueue(true);
            Command("Vocabulary", "CmdDeleteItem").Execute();
            Assert.Empty(context.Project.Vocabulary.Items);
            Assert.Empty(Words.GetChildren("Items"));
            // Once the list is empty, delete can no longer run.
            Assert.False(Command("Vocabulary", "CmdDeleteItem").CanExecute());
        }

        [Fact]
        public void ExportImportLeavesOutWordsThatAreThereAndRefusesProjects()
        {
            Start();
            ProjectFileTests.Filled();
            UI.Files.Enqueue(FilePath("words.sztvc"));
            Command("Vocabulary", "CmdExport").Execute();

            var context = New();
            var item = context.MetaSession.InsertReferenceInstance<SztVocabularyItem>(context.Project.Vocabulary);
            context.MetaSession.SetValue(item, "Value", "Baum");
            UI.Files.Enqueue(FilePath("words.sztvc"));
            Command("Vocabulary", "CmdImport").Execute();
            // Worked case: the package holds three words (the download test below loads three into
            // an empty project), and Baum is already in this project, so only Haus and Hund are
            // added and the count stays at three, with Baum first.
            Assert.Equal(new[] { "Baum", "Haus", "Hund" }, context.Project.Vocabulary.Items.Select(i => i.Value));
            // An imported word keeps its sentence exactly as it was exported.
            Assert.Equal("Der Haus ist groß.", context.Project.Vocabulary.Items.ElementAt(1).Sentence);

            ProjectFileTests.SaveAs(context, "project.szt");
            // A project file is refused: nothing is added, and the only message recorded mentions
            // the sztvc type.
            UI.Files.Enqueue(FilePath("project.szt"));
            Command("Vocabulary", "CmdImport").Execute();
            Assert.Equal(3, context.Project.Vocabulary.Items.Count());
            Assert.Contains("sztvc", UI.Messages.Single());
        }

        [Fact]
        public void DownloadLoadsTheHomepagePackageAndReportsAStoppedServer()
        {
            Start();
            ProjectFileTests.Filled();
            UI.Files.Enqueue(FilePath("download.sztvc"));
            Command("Vocabulary", "CmdExport").Execute();
            var package = File.ReadAllBytes(FilePath("download.sztvc"));

            // A local HttpListener on a random port from 18000 to 18999 stands in for the
            // homepage.
            var listener = new HttpListener();
            var homepage = "http://127.0.0.1:" + (18000 + new Random().Next(1000));
            listener.Prefixes.Add(homepage + "/");
            listener.Start();
            // The thread serves exactly one request: status 200 only for the package path and 404
            // otherwise, with the package bytes as the body either way.
            new Thread(() =>
            {
                var request = listener.GetContext();
                request.Response.StatusCode = request.Request.Url.AbsolutePath == "/download/schulzeit/SCHULzeit.sztvc" ? 200 : 404;
                request.Response.OutputStream.Write(package, 0, package.Length);
                request.Response.Close();
            }).Start();
            SztAppController.GetInstance().Homepage = homepage;

            var context = New();
            // The download asks for confirmation first; after a true answer the three words land
            // in the empty new project and a success message follows.
            UI.Answers.Enqueue(true);
            Command("Vocabulary", "CmdDownload").Execute();
            Assert.Equal(3, context.Project.Vocabulary.Items.Count());
            Assert.Equal(UI.GetResourceString("Message_Vocabulary_Download"), UI.Messages.Single());

            // With the listener stopped the request fails: the message is Download error and the
            // vocabulary stays as it was.
            listener.Stop();
            UI.Answers.Enqueue(true);
            Command("Vocabulary", "CmdDownload").Execute();
            Assert.Equal("Download error", UI.Messages.Last());
            Assert.Equal(3, context.Project.Vocabulary.Items.Count());
        }

        [Fact]
        public void UndoAndRedoTakeBackOneStepEach()
        {
            Start();
            var context = New();
            var undo = Command("Common", "CmdUndo");
            var redo = Command("Common", "CmdRedo");
            Assert.False(undo.CanExecute());

            // Three undo steps are recorded here: the insert, the Value edit and the delete, and
            // each is undone one at a time below.
            Command("Vocabulary", "CmdNewItem").Execute();
            var item = context.Project.Vocabulary.Items.Single();
            Words.GetChildren("Items").Single()["Value"] = "Maus";
            UI.Answers.Enqueue(true);
            Command("Vocabulary", "CmdDeleteItem").Execute();

            undo.Execute();
            Assert.Same(item, context.Project.Vocabulary.Items.Single());
            Assert.Single(Words.GetChildren("Items"));
            undo.Execute();
            Assert.Null(item.Value);
            undo.Execute();
            Assert.Empty(context.Project.Vocabulary.Items);
            Assert.False(undo.CanExecute());

            // Two redos replay the insert and the edit.
            redo.Execute();
            redo.Execute();
            Assert.Equal("Maus", context.Project.Vocabulary.Items.Single().Value);
            undo.Execute();
            Assert.Null(item.Value);
            Assert.True(redo.CanExecute());
            // Any new edit drops what could still be redone.
            Words.GetChildren("Items").Single()["Sentence"] = "Neu";
            Assert.False(redo.CanExecute());
        }
    }
}
