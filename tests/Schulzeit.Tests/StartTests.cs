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
            Assert.Same(context.Project, page.Observable);
            Assert.IsType<SztTasksViewModel>(page.Navigation.Current);
            Assert.Equal(context.FileName, page["Title"]);
            Assert.Equal("SCHULzeit - " + context.FileName, Main["Title"]);

            var second = New();
            Assert.Equal(2, Main.GetChildren("Pages").OfType<SztProjectViewModel>().Count());
            Assert.NotEqual(context.FileName, second.FileName);
            Assert.Same(second, Main.ProjectContext);
        }
    }
}
