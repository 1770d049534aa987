/*
 * Drives the running app through its command sets to check math and vocabulary tasks end to end.
 * Each test calls Start to close what an earlier test left open, then opens a project, writes its
 * options through the meta session and creates a task by command. The task works apart from the
 * test thread, so tests poll with WaitFor and read the task view's properties by name. Spoken text
 * is read from the log that Spoken clears, so assertions count how often a phrase occurs. Items
 * builds math items without running a task, so generated expressions can be checked in bulk.
 */
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Schulzeit.Controller;
using AlveFen.Product.Schulzeit.Model;
using AlveFen.Product.Schulzeit.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static AlveFen.Product.Schulzeit.Tests.TestApp;

namespace AlveFen.Product.Schulzeit.Tests
{
    public class TaskTests
    {
        /// <summary>
        /// Casts without checks, so it only works once a project is the active page and its
        /// navigation shows a task view; otherwise it fails with a cast or null exception.
        /// </summary>
        private static SztTaskViewModel TaskPage => (SztTaskViewModel)((SztProjectViewModel)Main.ActivePage).Navigation.Current;

        /// <summary>
        /// Opens a new project and writes each (field, value) pair into its math options; with no
        /// pairs the defaults stay. Values are boxed, so each must fit the option's type, e.g. an
        /// int for ItemCount and a string for MultiplicationSeries.
        /// </summary>
        private static SztProjectContext Project(params (string Field, object Value)[] mathOptions)
        {
            var context = New();
            foreach (var (field, value) in mathOptions)
                context.MetaSession.SetValue(context.Project.MathOptions, field, value);
            return context;
        }

        // The running task's current item, once started, answered through the task view and solved.
        private static MvcViewModel Answer(Func<SztTaskItem, object> answer)
        {
            // Besides an item and AtWork, the item must still be Pending, so a call made right
            // after an earlier Answer does not pick up the item that was just solved.
            WaitFor(() => TaskPage["CurrentItem"] is MvcViewModel item && (bool)TaskPage["AtWork"] && ((SztTaskItem)item.Observable).SolveState == SztSolveState.Pending);
            var current = (MvcViewModel)TaskPage["CurrentItem"];
            // The answer function gets the model item, so a test can build the right answer from
            // its Result or a wrong one from it; the value goes into the view model's
            // CurrentResult.
            current["CurrentResult"] = answer((SztTaskItem)current.Observable);
            // Solve goes through the Task command set, so it acts on the task that command set
            // targets, not on current directly.
            Command("Task", SztTaskCommand.CmdSolve).Execute();
            return current;
        }

        private static SztTask NewMathTask()
        {
            Command("MathTask", SztMathTaskCommand.CmdNewMathTask).Execute();
            // The new task is read back from the selected project's selection, so this needs the
            // command to select the task it creates.
            return SztProjectContext.SelectedProjectContext.Selected.SelectSingle<SztTask>();
        }

        [Fact]
        public void RightAnswerTurnsGreenAndTheTaskFinishes()
        {
            Start();
            // With ItemCount 1 the first answered item is also the last, so one answer lets the
            // task finish.
            Project(("ItemCount", 1));
            var task = NewMathTask();

            var item = Answer(i => ((SztMathTaskItem)i).Result);
            Assert.Equal(SztSolveState.Successful, ((SztTaskItem)item.Observable).SolveState);
            // The view exposes a colour value per solve state; this pins the value for Successful.
            Assert.Equal(0x8000, item["SolveStateColor"]);

            WaitFor(() => task.IsFinished && !task.IsRunning);
            var spoken = Spoken();
            // The result text and the success label are each spoken exactly once.
            Assert.Single(spoken, ((SztMathTaskItem)item.Observable).Result.ToString());
            Assert.Single(spoken, UI.GetResourceString("Label_Successful"));
            Assert.Single(task.Items);
            // Once finished, the Start command is disabled and a direct task.Start() adds no item,
            // so the task keeps its one item.
            Assert.False(Command("Task", "CmdStart").CanExecute());
            task.Start();
            Assert.Single(task.Items);
        }

        [Fact]
        public void WrongAnswerAndTimeOutTurnRed()
        {
            Start();
            // Two items with DurationPerItem 1: the first is answered wrongly, the second is left
            // unanswered until it fails.
            Project(("ItemCount", 2), ("DurationPerItem", 1));
            var task = NewMathTask();

            var wrong = Answer(i => ((SztMathTaskItem)i).Result + 1);
            Assert.Equal(0xFF, wrong["SolveStateColor"]);

            WaitFor(() => task.IsFinished && !task.IsRunning);
            var late = (SztMathTaskItem)task.Items.Last();
            Assert.Equal(SztSolveState.Failed, late.SolveState);
            // The unanswered item has no FinalResult, while the wrongly answered one has a
            // FinalResult that is spoken.
            Assert.Null(late.FinalResult);
            var spoken = Spoken();
            Assert.Single(spoken, ((SztMathTaskItem)wrong.Observable).FinalResult.ToString());
            // Each failed item speaks the failure label once, giving a count of 2.
            Assert.Equal(2, spoken.Count(s => s == UI.GetResourceString("Label_Failed")));
        }

        [Fact]
        public void AnAnsweredItemIsNotSolvedAgainWhenTheTaskGoesOn()
        {
            Start();
            // One item is driven directly: start, set CurrentResult through the meta session,
            // solve, then Continue; the result must be spoken only once, so Continue must not
            // solve it again.
            var item = Items(1)[0];
            item.Start();
            item.MetaSession.SetValue(item, "CurrentResult", item.Result);
            item.Solve();
            item.Continue();
            Assert.Single(Spoken(), item.Result.ToString());
        }

        [Fact]
        public void NoActiveOperationIsAConditionsConflict()
        {
            Start();
            // With all four operations off nothing can be generated: one conflict message, a task
            // that is not running and no items.
            Project(("SummationActive", false), ("SubtractionActive", false), ("MultiplicationActive", false), ("DivisionActive", false));
            var task = NewMathTask();

            Assert.Equal(UI.GetResourceString("Message_Task_Conditions_Conflict"), UI.Messages.Single());
            Assert.False(task.IsRunning);
            Assert.Empty(task.Items);
        }

        [Fact]
        public void StopDropsTheUnfinishedItemAndStartGoesOn()
        {
            Start();
            Project(("ItemCount", 3));
            var task = NewMathTask();
            // Waits for the first item so the stop comes in the middle of an item.
            WaitFor(() => task.CurrentItem != null);

            // The stopped thread has tidied up when it tells the task view that the task has no item.
            var stopped = false;
            TaskPage.PropertyChanged += (s, e) => stopped |= e.PropertyName == "AtWork" && task.CurrentItem == null;
            Command("Task", "CmdStop").Execute();
            WaitFor(() => stopped);
            Assert.Null(task.CurrentItem);
            Assert.False(task.IsRunning);
            // The unfinished item is dropped, so the stopped task has no items.
            Assert.Empty(task.Items);

            // Starting again reuses the same task object; after one answered item it holds exactly
            // that item.
            Command("Task", "CmdStart").Execute();
            Answer(i => ((SztMathTaskItem)i).Result);
            Assert.Single(task.Items);
            Command("Task", "CmdStop").Execute();
            WaitFor(() => task.CurrentItem == null);
        }

        [Fact]
        public void VocabularyTaskSpeaksWordsAndMarksTrimmedAnswers()
        {
            Start();
            var context = ProjectFileTests.Filled();
            // Turning off the first word of the filled project's vocabulary leaves the task
            // expecting two items.
            context.MetaSession.SetValue(context.Project.Vocabulary.Items.First(), "Active", false);
            Command("VocabularyTask", SztVocabularyTaskCommand.CmdNewVocabularyTask).Execute();
            var task = (SztVocabularyTask)context.Selected.SelectSingle<SztTask>();
            Assert.Equal(2, task.ExpectedItemCount);

            // The answer is padded with spaces and still counts as Successful, so the comparison
            // ignores surrounding spaces.
            var first = Answer(i => " " + ((SztVocabularyTaskItem)i).Result + " ");
            var word = (SztVocabularyTaskItem)first.Observable;
            // The view model's EncryptedSentence is compared with a fixed sentence containing ???
            // in its place.
            Assert.Equal("Der ??? ist groß.", first["EncryptedSentence"]);
            Assert.Equal(SztSolveState.Successful, word.SolveState);

            var second = Answer(i => "falsch");
            Assert.Equal(SztSolveState.Failed, ((SztTaskItem)second.Observable).SolveState);
            WaitFor(() => task.IsFinished);
            // Results are sorted first, since the test does not fix the order in which words are
            // asked.
            Assert.Equal(new[] { "Baum", "Hund" }, task.Items.Cast<SztVocabularyTaskItem>().Select(i => i.Result).OrderBy(r => r));
            // After the task finishes, CmdSpeakWord can no longer run.
            Assert.False(Command("VocabularyTask", SztVocabularyTaskCommand.CmdSpeakWord).CanExecute());
        }

        [Fact]
        public void EmptyWordListOffersTheDownloadAndDecliningIsAConflict()
        {
            Start();
            New();
            // The single queued false declines the download offer, after which the conflict
            // message follows and the created task has no items.
            UI.Answers.Enqueue(false);
            Command("VocabularyTask", SztVocabularyTaskCommand.CmdNewVocabularyTask).Execute();

            Assert.Equal(new[] { UI.GetResourceString("Message_Vocabulary_Download"), UI.GetResourceString("Message_Task_Conditions_Conflict") }, UI.Messages);
            Assert.Empty(SztProjectContext.SelectedProjectContext.Selected.SelectSingle<SztTask>().Items);
        }

        [Fact]
        public void DeleteRemovesSelectedTasksWhenConfirmed()
        {
            Start();
            var context = ProjectFileTests.Filled();
            foreach (var task in context.Project.Tasks)
                context.Select(task);
            var tasks = ((SztProjectViewModel)Main.ActivePage).GetChildren("Tasks").Single();
            // Both model tasks are selected, and the view's task list shows two selected children.
            Assert.Equal(2, tasks.GetChildren("Tasks").Count(t => t.IsSelected));

            // The first delete is declined and both tasks remain; the confirmed second delete
            // removes them from the model and from the view.
            UI.Answers.Enqueue(false);
            Command("Task", "CmdDelete").Execute();
            Assert.Equal(2, context.Project.Tasks.Count());
            UI.Answers.Enqueue(true);
            Command("Task", "CmdDelete").Execute();
            Assert.Empty(context.Project.Tasks);
            Assert.Empty(tasks.GetChildren("Tasks"));
        }

        /// <summary>
        /// Inserts a math task straight into the project and asks it for count items without
        /// starting it.
        /// </summary>
        private static List<SztMathTaskItem> Items(int count, params (string Field, object Value)[] mathOptions)
        {
            var context = Project(mathOptions);
            var task = context.MetaSession.InsertReferenceInstance<SztMathTask>(context.Project);
            return Enumerable.Range(0, count).Select(i => (SztMathTaskItem)task.InsertItem()).ToList();
        }

        [Fact]
        public void ItemsFollowTheMathOptions()
        {
            Start();
            // Thirty items per case widen the sample. Sums never carry: unit digits add to at most
            // 9 (23+45: 3+5=8) and the result stays at most 100.
            var sums = Items(30, ("SubtractionActive", false), ("MultiplicationActive", false), ("DivisionActive", false));
            Assert.All(sums, i => Assert.True(i.Operand1 % 10 + i.Operand2 % 10 <= 9 && i.Result <= 100 && i.Operation == SztMathOperation.Summation, i.Expression));

            var differences = Items(30, ("SummationActive", false), ("MultiplicationActive", false), ("DivisionActive", false));
            // Differences never borrow (unit digit of Operand1 at least that of Operand2) and stay
            // above 0.
            Assert.All(differences, i => Assert.True(i.Operand1 % 10 >= i.Operand2 % 10 && i.Result > 0, i.Expression));

            var products = Items(30, ("SummationActive", false), ("SubtractionActive", false), ("DivisionActive", false), ("MultiplicationSeries", "7"));
            // Series "7" makes one factor 7.
            Assert.All(products, i => Assert.True((i.Operand1 == 7 || i.Operand2 == 7) && i.Result == i.Operand1 * i.Operand2, i.Expression));

            var quotients = Items(30, ("SummationActive", false), ("SubtractionActive", false), ("MultiplicationActive", false), ("DivisionSeries", "4"));
            // Series "4" makes either the divisor or the quotient 4, and every division is exact,
            // e.g. 28 / 4 = 7 gives 7 * 4 = 28.
            Assert.All(quotients, i => Assert.True(i.Operand2 == 4 || i.Result == 4, i.Expression));
            Assert.All(quotients, i => Assert.Equal(i.Operand1, i.Result * i.Operand2));
        }

        [Fact]
        public void NoExpressionRepeatsInATask()
        {
            Start();
            var items = Items(20);
            // Twenty items give twenty distinct expressions, and none has result 0.
            Assert.Equal(20, items.Select(i => i.Expression).Distinct().Count());
            Assert.DoesNotContain(items, i => i.Result == 0);
        }
    }
}
