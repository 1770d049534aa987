/*
 * Builds the controls of each page in code from MVC view models. Create picks a builder by view
 * model type, and each builder binds editors and lists to the view model's named fields and
 * children. Toolbar and menu items are tied to rich commands through CommandItem, which keeps them
 * in one shared list; RefreshCommands, polled by the main window's timer, updates that list. User
 * edits go back through Write, which reports a rejected value instead of throwing. Whenever Watch
 * sees a change, lists are refilled whole from the view model's children. The row selection of a
 * list is mirrored into the MVC context, with a guard flag and a deferred call so that the refills
 * and the selection do not disturb each other.
 */
using AlveFen.Common.App;
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Schulzeit.Controller;
using AlveFen.Product.Schulzeit.Model;
using AlveFen.Product.Schulzeit.ViewModel;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace AlveFen.Product.Schulzeit.View
{
    /// <summary>
    /// Die Seitenansichten, im Code gebaut, je Ansichtsmodell eine; gebunden über die Felder der Ansichtsmodelle.
    /// </summary>
    internal static class SztViews
    {
        #region Commands

        /// <summary>
        /// Holds every item made by CommandItem together with its command. Entries leave only when
        /// RefreshCommands finds their item disposed, so the list grows as pages open and shrinks
        /// after they close.
        /// </summary>
        private static readonly List<Tuple<ToolStripItem, RichCommand>> commandItems = new List<Tuple<ToolStripItem, RichCommand>>();

        private static IUIMediator UIMediator => SztAppController.GetInstance().UIMediator;

        private static MvcCommandSets Commands => SztMainViewModel.GetInstance().Commands;

        /// <summary>
        /// Looks texts up as Label_&lt;key&gt;, with the key itself as fallback. For example,
        /// "Tasks" gives the Label_Tasks resource, or "Tasks" if that resource is missing.
        /// </summary>
        internal static string Label(string key) => UIMediator.GetResourceString("Label_" + key, key);

        /// <summary>
        /// The item's text comes from the command's key. A click runs the given action if there is
        /// one, and otherwise executes the command with true. Each call subscribes once more to
        /// Click, so an item should pass through here only once.
        /// </summary>
        internal static ToolStripItem CommandItem(ToolStripItem item, RichCommand command, Action click = null)
        {
            item.Text = Label(command.Key);
            item.Click += (s, e) => (click ?? (() => command.Execute(true)))();
            commandItems.Add(Tuple.Create(item, command));
            return item;
        }

        internal static void RefreshCommands()
        {
            // Items of closed pages are dropped before any state is read from them.
            commandItems.RemoveAll(c => c.Item1.IsDisposed);
            foreach (var (item, command) in commandItems)
            {
                // Only buttons and menu items can show a checked state; any other item type gets
                // Enabled alone.
                item.Enabled = command.CanExecute();
                if (item is ToolStripButton button)
                { button.Checked = command.IsChecked; }
                else if (item is ToolStripMenuItem menuItem)
                { menuItem.Checked = command.IsChecked; }
            }
        }

        private static ToolStrip ToolBar(params ToolStripItem[] items)
        {
            var bar = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
            bar.Items.AddRange(items);
            return bar;
        }

        /// <summary>
        /// Looks the command up by set name and key in the main view model's command sets, and
        /// binds it to a new toolbar button.
        /// </summary>
        private static ToolStripItem Button(string set, string key, Action click = null)
        {
            return CommandItem(new ToolStripButton(), Commands[set][key], click);
        }

        #endregion

        #region Binding

        // Calls refresh when the view model or one of its children changes, while the control lives.
        private static void Watch(Control control, MvcViewModel viewModel, Action refresh)
        {
            // Holds the children that already have the handler, so each child is subscribed once
            // however often Subscribe runs.
            var watched = new HashSet<MvcViewModel>();
            // New Items or Tasks children are subscribed before the refresh, so rows added by this
            // change are watched too. No handler is ever removed; once the control is disposed,
            // the handlers stay attached but do nothing.
            void Changed(object s, EventArgs e) { if (!control.IsDisposed) { Subscribe(); refresh(); } }
            void Subscribe()
            {
                // Where(watched.Add) lets a child through only on the first Add, which is the one
                // that returns true.
                foreach (var child in viewModel.GetChildren("Items").Concat(viewModel.GetChildren("Tasks")).Where(watched.Add))
                { child.PropertyChanged += Changed; }
            }

            viewModel.PropertyChanged += Changed;
            // A children change is handled like a property change, so new children are subscribed
            // and the control is refilled.
            viewModel.ChildrenChanged += (s, name) => Changed(s, EventArgs.Empty);
            Subscribe();
            // The first refresh fills the control at once, without waiting for a change.
            refresh();
        }

        /// <summary>
        /// Assigns through the view model's indexer. If that throws, the message appears with the
        /// field's label as its caption, and UpdateField is called for the field instead of letting
        /// the exception reach the event handler.
        /// </summary>
        private static void Write(MvcViewModel viewModel, string field, object value)
        {
            try
            {
                viewModel[field] = value;
            }
            catch (Exception e)
            {
                UIMediator.ShowMessage(Label(field), e.Message, MessageType.Error);
                viewModel.UpdateField(field);
            }
        }

        /// <summary>
        /// Picks the control by the field's type. A bool gives a check box, an enum gives a
        /// drop-down list of all its values, and any other type gives a text box that writes when
        /// focus leaves or on Enter. Every handler compares with the view model's current value
        /// first, so show, which sets the control from the model, never writes the same value back.
        /// </summary>
        private static Control Editor(MvcViewModel viewModel, string field, Type type)
        {
            Control editor;
            Action show;

            if (type == typeof(bool))
            {
                var box = new CheckBox();
                show = () => box.Checked = (bool)viewModel[field];
                box.CheckedChanged += (s, e) => { if (box.Checked != (bool)viewModel[field]) { Write(viewModel, field, box.Checked); } };
                editor = box;
            }
            else if (type.IsEnum)
            {
                var box = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
                box.Items.AddRange(Enum.GetValues(type).Cast<object>().ToArray());
                show = () => box.SelectedItem = viewModel[field];
                box.SelectedIndexChanged += (s, e) => { if (!Equals(box.SelectedItem, viewModel[field])) { Write(viewModel, field, box.SelectedItem); } };
                editor = box;
            }
            else
            {
                var box = new TextBox { Width = 300 };
                show = () => box.Text = Convert.ToString(viewModel[field]);
                Action write = () => { if (box.Text != Convert.ToString(viewModel[field])) { Write(viewModel, field, box.Text); } };
                box.Leave += (s, e) => write();
                box.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { write(); } };
                editor = box;
            }

            // Re-shows on a change of this field, or on an empty property name, which is taken to
            // mean that all fields changed.
            viewModel.PropertyChanged += (s, e) => { if (!editor.IsDisposed && (e.PropertyName == field || e.PropertyName == "")) { show(); } };
            show();
            return editor;
        }

        /// <summary>
        /// Stacks one label and editor row per field, 28 pixels apart, starting at y 20. For three
        /// fields the rows sit at 20, 48 and 76, top ends at 104 and the group is 112 high.
        /// </summary>
        private static Control ColumnsPanel(MvcViewModel viewModel, string caption, IEnumerable<string> fields)
        {
            var group = new GroupBox { Text = caption, Width = 560 };
            var top = 20;
            foreach (var field in fields)
            {
                // The editor's kind comes from the type of the column's property on the
                // observable's class.
                var editor = Editor(viewModel, field, MetaSession.Column(viewModel.Observable.GetType(), field).PropertyType);
                editor.Location = new Point(200, top);
                group.Controls.Add(new Label { Text = Label(field), Location = new Point(10, top + 3), Width = 185 });
                group.Controls.Add(editor);
                top += 28;
            }

            group.Height = top + 8;
            return group;
        }

        private static IEnumerable<string> Columns(Type type)
        {
            // Only writable properties are offered. Each is named by its column's value property
            // name when that is set, and otherwise by the property name.
            return MetaSession.Columns(type).Where(c => c.Property.CanWrite).Select(c => c.Column.ValuePropertyName ?? c.Property.Name);
        }

        private static ListView List(params string[] columns)
        {
            var list = new ListView { View = System.Windows.Forms.View.Details, FullRowSelect = true, HideSelection = false, Dock = DockStyle.Fill };
            foreach (var column in columns)
            { list.Columns.Add(Label(column), 300); }
            return list;
        }

        // The rows of the list are the view models; their selection is the project context's.
        private static void Fill(ListView list, IEnumerable<MvcViewModel> rows, Func<MvcViewModel, ListViewItem> row)
        {
            // Tag stays non-null while filling, so SelectRows ignores the selection changes made
            // here.
            list.Tag = true;
            list.BeginUpdate();
            list.Items.Clear();
            foreach (var viewModel in rows)
            {
                var item = row(viewModel);
                item.Tag = viewModel;
                list.Items.Add(item);
                // Selection is set after the item is added, copying the view model's IsSelected.
                item.Selected = viewModel.IsSelected;
            }
            list.EndUpdate();
            list.Tag = null;
        }

        private static void SelectRows(ListView list, MvcContext context)
        {
            list.SelectedIndexChanged += (s, e) =>
            {
                // Skips changes caused by Fill.
                if (list.Tag != null)
                { return; }

                //Erst nach dem Klick übernehmen: die Änderung füllt die Liste neu, die angeklickte Zeile ginge verloren
                list.BeginInvoke(new Action(() =>
                {
                    // The page may have closed before the queued call runs.
                    if (list.IsDisposed)
                    { return; }

                    // ToList copies each row's view model and selected state before any context
                    // call, because those calls may refill the list. A row is then selected or
                    // unselected in the context only where its state differs from IsSelected.
                    foreach (var (viewModel, selected) in list.Items.Cast<ListViewItem>().Select(i => ((MvcViewModel)i.Tag, i.Selected)).ToList())
                    {
                        if (selected && !viewModel.IsSelected)
                        { context.Select(viewModel.Observable); }
                        else if (!selected && viewModel.IsSelected)
                        { context.UnSelect(viewModel.Observable); }
                    }
                }));
            };
        }

        #endregion

        #region Views

        /// <summary>
        /// Any other view model type gets only a label with its title.
        /// </summary>
        internal static Control Create(MvcViewModel viewModel)
        {
            switch (viewModel)
            {
                case SztWelcomeViewModel welcome: return Welcome(welcome);
                case SztProjectViewModel project: return Project(project);
                case SztTasksViewModel tasks: return Tasks(tasks);
                case SztTaskViewModel task: return Task(task);
                case SztOptionsViewModel options: return Options(options);
                case SztVocabularyViewModel vocabulary: return Vocabulary(vocabulary);
                default: return new Label { Text = Convert.ToString(viewModel["Title"]) };
            }
        }

        private static Control Welcome(MvcViewModel viewModel)
        {
            var panel = new Panel { Dock = DockStyle.Fill };
            var title = new Label { Text = Convert.ToString(viewModel["Title"]), Dock = DockStyle.Top, Height = 50, Font = new Font(FontFamily.GenericSansSerif, 18) };
            var caption = new Label { Text = Label("RecentDocuments"), Dock = DockStyle.Top };
            // The list shows whatever the RecentDocuments field holds. A double-click or Enter
            // opens the selected entry, and an error while opening is shown in a message box
            // instead of being thrown.
            var list = new ListBox { Dock = DockStyle.Fill, DataSource = viewModel["RecentDocuments"] };
            Action open = () =>
            {
                try { RecentDocuments.GetInstance().Open((string)list.SelectedItem); }
                catch (Exception e) { UIMediator.ShowMessage(Label("RecentDocuments"), e.Message, MessageType.Error); }
            };
            list.DoubleClick += (s, e) => open();
            list.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { open(); } };

            // Order matters for docking. The fill control comes first in the collection and the
            // top-docked ones last, so the toolbar sits above the title and the caption, and the
            // list takes the rest.
            panel.Controls.AddRange(new Control[] { list, caption, title, ToolBar(CommandItem(new ToolStripButton(), (RichCommand)viewModel["ClosePageCommand"])) });
            return panel;
        }

        /// <summary>
        /// Shows the view model that the project's navigation currently points to, and rebuilds the
        /// content on every Navigated event. The old content is disposed so that its Watch and
        /// Editor handlers stop and its command items leave the shared list.
        /// </summary>
        private static Control Project(SztProjectViewModel viewModel)
        {
            var panel = new Panel { Dock = DockStyle.Fill };
            var content = new Panel { Dock = DockStyle.Fill };
            // This button is not made by CommandItem, so RefreshCommands never disables it.
            var tasks = new ToolStripButton(Label("Tasks"));
            tasks.Click += (s, e) => viewModel.Navigation.NavigateChild(typeof(SztTasksViewModel));

            Action show = () =>
            {
                foreach (Control old in content.Controls.Cast<Control>().ToList())
                { old.Dispose(); }
                content.Controls.Add(Create(viewModel.Navigation.Current));
                // Refreshes the commands at once, so the toolbar fits the new content before the
                // next timer tick.
                RefreshCommands();
            };
            viewModel.Navigation.Navigated += (s, e) => { if (!content.IsDisposed) { show(); } };
            show();

            panel.Controls.AddRange(new Control[] { content, ToolBar(tasks,
                Button("Navigate", SztNavigateCommand.CmdNavigateToOptions), Button("Navigate", SztNavigateCommand.CmdNavigateToVocabulary),
                Button("Navigate", SztNavigateCommand.CmdNavigateToTask), Button("Navigate", SztNavigateCommand.CmdNavigateBack), new ToolStripSeparator(),
                CommandItem(new ToolStripButton(), (RichCommand)viewModel["ClosePageCommand"])) });
            return panel;
        }

        private static Control Tasks(MvcViewModel viewModel)
        {
            var panel = new Panel { Dock = DockStyle.Fill };
            var list = List("Tasks", "State");
            SelectRows(list, viewModel.MvcContext);
            // Each row shows a task's description and a Finished or Open label. Selected rows
            // become the context's selection.
            Watch(list, viewModel, () => Fill(list, viewModel.GetChildren("Tasks"), task =>
                new ListViewItem(new[] { Convert.ToString(task["Description"]), Label((bool)task["IsFinished"] ? "Finished" : "Open") })));

            panel.Controls.AddRange(new Control[] { list, ToolBar(
                Button("MathTask", SztMathTaskCommand.CmdNewMathTask), Button("VocabularyTask", SztVocabularyTaskCommand.CmdNewVocabularyTask), new ToolStripSeparator(),
                Button("Navigate", SztNavigateCommand.CmdNavigateToTask), Button("Task", "CmdStart"), Button("Task", "CmdStop"), Button("Task", "CmdDelete")) });
            return panel;
        }

        private static Control Task(MvcViewModel viewModel)
        {
            var panel = new Panel { Dock = DockStyle.Fill };
            var list = List("Task", "Answer");
            var current = new Label { Dock = DockStyle.Top, Height = 60, Font = new Font(FontFamily.GenericSansSerif, 20) };
            var time = new Label { Dock = DockStyle.Top };
            var input = new TextBox { Dock = DockStyle.Top, Font = new Font(FontFamily.GenericSansSerif, 16) };
            // Holds the item for which the input box was last cleared. The box is cleared and
            // focused only when the current item changes, so text being typed survives other
            // refreshes.
            MvcViewModel shown = null;

            // Enter and the Solve button both land here. The typed text is written to the current
            // item's CurrentResult, and then the Solve command is executed. With no current item,
            // nothing happens.
            Action solve = () =>
            {
                if (viewModel["CurrentItem"] is MvcViewModel item)
                {
                    Write(item, "CurrentResult", input.Text);
                    Commands["Task"][SztTaskCommand.CmdSolve].Execute(true);
                }
            };
            input.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { solve(); } };

            Watch(list, viewModel, () =>
            {
                // Math items show their expression. Other items show their result only once
                // finished, and question marks before that. The row color is SolveStateColor read
                // as a Win32 color value.
                Fill(list, viewModel.GetChildren("Items"), item => new ListViewItem(new[] {
                    Convert.ToString(item.Observable is SztMathTaskItem ? item["Expression"] : (bool)item["IsFinished"] ? item["Result"] : "???"),
                    Convert.ToString(item["FinalResult"]) }) { BackColor = ColorTranslator.FromWin32((int)item["SolveStateColor"]) });

                var currentItem = viewModel["CurrentItem"] as MvcViewModel;
                current.Text = currentItem == null ? "" : currentItem.Observable is SztMathTaskItem ? currentItem["Expression"] + " =" : Convert.ToString(currentItem["EncryptedSentence"]);
                time.Text = currentItem == null ? "" : $"{Label("RemainingTime")}: {currentItem["RemainingTime"]} s";
                // Typing is possible only while AtWork is true.
                input.Enabled = (bool)viewModel["AtWork"];
                if (currentItem != shown)
                {
                    shown = currentItem;
                    input.Text = "";
                    input.Focus();
                }
            });

            panel.Controls.AddRange(new Control[] { list, input, time, current, ToolBar(
                Button("Task", SztTaskCommand.CmdSolve, solve), Button("VocabularyTask", SztVocabularyTaskCommand.CmdSpeakWord),
                Button("VocabularyTask", SztVocabularyTaskCommand.CmdSpeakSentence), new ToolStripSeparator(),
                Button("Task", "CmdStart"), Button("Task", "CmdStop")) });
            return panel;
        }

        private static Control Options(MvcViewModel viewModel)
        {
            // Shows one group for the project's writable columns, then one group per MathOptions
            // child and one per VocabularyOptions child, stacked top-down with scrolling.
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
            panel.Controls.Add(ColumnsPanel(viewModel, Label("CmdNavigateToOptions"), Columns(typeof(SztProject))));
            foreach (var math in viewModel.GetChildren("MathOptions"))
            { panel.Controls.Add(ColumnsPanel(math, Label("Math"), Columns(typeof(SztMathOptions)))); }
            foreach (var vocabulary in viewModel.GetChildren("VocabularyOptions"))
            { panel.Controls.Add(ColumnsPanel(vocabulary, Label("Vocabulary"), Columns(typeof(SztVocabularyOptions)))); }
            return panel;
        }

        private static Control Vocabulary(MvcViewModel viewModel)
        {
            var panel = new Panel { Dock = DockStyle.Fill };
            var list = List("Value", "Sentence", "Active");
            var editor = new Panel { Dock = DockStyle.Bottom, Height = 130 };
            // Holds the row the editor panel shows now. edit rebuilds the panel only when the
            // single selected row changes, and empties it when no row, or more than one, is
            // selected.
            MvcViewModel edited = null;

            Action edit = () =>
            {
                var selected = list.SelectedItems.Count == 1 ? (MvcViewModel)list.SelectedItems[0].Tag : null;
                if (selected == edited)
                { return; }

                edited = selected;
                foreach (Control old in editor.Controls.Cast<Control>().ToList())
                { old.Dispose(); }
                if (selected != null)
                { editor.Controls.Add(ColumnsPanel(selected, Label("Vocabulary_Words"), new[] { "Value", "Sentence", "Active" })); }
            };

            SelectRows(list, viewModel.MvcContext);
            list.SelectedIndexChanged += (s, e) => edit();
            Watch(list, viewModel, () =>
            {
                Fill(list, viewModel.GetChildren("Items"), item => new ListViewItem(new[] {
                    Convert.ToString(item["Value"]), Convert.ToString(item["Sentence"]), Label((bool)item["Active"] ? "Yes" : "No") }));
                // The refill may change the selection, so the editor is checked again.
                edit();
            });

            // The fill list comes first and the bottom editor and top toolbar after it, so the
            // docked panels take their edges before the list fills the rest.
            panel.Controls.AddRange(new Control[] { list, editor, ToolBar(
                Button("Vocabulary", SztVocabularyCommand.CmdNewItem), Button("Vocabulary", SztVocabularyCommand.CmdDeleteItem), new ToolStripSeparator(),
                Button("Vocabulary", "CmdImport"), Button("Vocabulary", "CmdExport"), Button("Vocabulary", "CmdDownload"), new ToolStripSeparator(),
                Button("Common", "CmdUndo"), Button("Common", "CmdRedo")) });
            return panel;
        }

        #endregion
    }
}
