/*
 * Checks the app's start-up paths through its top-level view model Main: opening new projects as
 * pages, closing the welcome and project pages, the help message and exit. Prompts are answered
 * ahead of time through UI.Answers, where a null answer keeps the page or the app open and false
 * lets it close.
 */
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Schulzeit.Controller;
using AlveFen.Product.Schulzeit.ViewModel;
using System.Linq;
using Xunit;
using static AlveFen.Product.Schulzeit.Tests.TestApp;

namespace AlveFen.Product.Schulzeit.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewOpensProjectPageOnItsTasks()
        {
            Start();
            var context = New();

            var page = Main.GetChildren("Pages").OfType<SztProjectViewModel>().Single();
            // A new project page observes the project and starts on its task list.
            Assert.Same(context.Project, page.Observable);
            Assert.IsType<SztTasksViewModel>(page.Navigation.Current);
            Assert.Equal(context.FileName, page["Title"]);
            // The main title is SCHULzeit, a dash and the active project's file name.
            Assert.Equal("SCHULzeit - " + context.FileName, Main["Title"]);

            // A second New adds a page rather than replacing the first, gets its own file name and
            // becomes the main ProjectContext.
            var second = New();
            Assert.Equal(2, Main.GetChildren("Pages").OfType<SztProjectViewModel>().Count());
            Assert.NotEqual(context.FileName, second.FileName);
            Assert.Same(second, Main.ProjectContext);
        }
    
        [Fact]
        public void ClosingPagesRemovesWelcomeAndAsksBeforeClosingProject()
        {
            Start();
            // Whether a welcome page is there after Start is not fixed by this test, so it is only
            // closed when found.
            var welcome = Main.GetChildren("Pages").OfType<SztWelcomeViewModel>().SingleOrDefault();
            if (welcome != null)
            {
                ((SztBaseCommand)welcome["ClosePageCommand"]).Execute();
                Assert.Empty(Main.GetChildren("Pages").OfType<SztWelcomeViewModel>());
            }

            var context = New();
            var page = Main.GetChildren("Pages").OfType<SztProjectViewModel>().Single();
            var close = (SztBaseCommand)page["ClosePageCommand"];

            // A null answer to the close prompt keeps the page, and the message names the project
            // file; false then closes the page and drops the project context.
            UI.Answers.Enqueue(null);
            close.Execute();
            Assert.Contains(page, Main.GetChildren("Pages"));
            Assert.Contains(context.FileName, UI.Messages.Last());

            UI.Answers.Enqueue(false);
            close.Execute();
            Assert.DoesNotContain(page, Main.GetChildren("Pages"));
            Assert.Empty(SztProjectContext.ProjectContexts);
        }

        [Fact]
        public void HelpIsShownAndExitAsksToSaveChangedProjects()
        {
            Start();
            // Help shows the resource text as a message.
            Command("Common", "CmdHelp").Execute();
            Assert.Equal(UI.GetResourceString("Message_Help"), UI.Messages.Single());

            New();
            // Exit with an open project asks first: null leaves the app and the project open, and
            // false exits and clears all project contexts.
            UI.Answers.Enqueue(null);
            Command("Common", "CmdExit").Execute();
            Assert.False(UI.Exited);
            Assert.Single(SztProjectContext.ProjectContexts);

            UI.Answers.Enqueue(false);
            Command("Common", "CmdExit").Execute();
            Assert.True(UI.Exited);
            Assert.Empty(SztProjectContext.ProjectContexts);
        }
    }
}
