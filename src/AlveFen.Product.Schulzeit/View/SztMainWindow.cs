/*
 * Provides the main form, which the controller uses as its IUIMediator for texts, message boxes,
 * file dialogs and closing. Attach turns the main view model's command sets into menus and its
 * "Pages" children into tab pages, and SztViews.Create fills each page. Attach must run before any
 * other member that reads the model, because ShowTitle, ShowPages and RefreshAll all use it. A 300
 * ms timer re-evaluates the state of every command item. The showing flag keeps tab selections
 * made in code from being sent back into a project's context. Closing first asks the controller
 * whether it may shut down, and then shuts it down.
 */
using AlveFen.Common.App;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Schulzeit.Controller;
using AlveFen.Product.Schulzeit.ViewModel;
using System;
using System.Drawing;
using System.Linq;
using System.Resources;
using System.Windows.Forms;

namespace AlveFen.Product.Schulzeit.View
{
    /// <summary>
    /// Hauptfenster: ein Menü je Befehlsgruppe, eine Registerkarte je Seite; vermittelt Dialoge und Texte.
    /// </summary>
    public class SztMainWindow : Form, IUIMediator
    {
        #region Constructor

        /// <summary>
        /// Looks texts up in the Strings resources of this assembly. GetString gives null for a
        /// missing key, and GetResourceString replaces that with a default.
        /// </summary>
        private static readonly ResourceManager strings = new ResourceManager("AlveFen.Product.Schulzeit.Strings", typeof(SztMainWindow).Assembly);

        private readonly MenuStrip menu = new MenuStrip();
        private readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        private readonly Timer timer = new Timer { Interval = 300 };
        private SztMainViewModel model;
        /// <summary>
        /// Is true while code changes the selected tab, so the SelectedIndexChanged handler does
        /// not select that page's project context in return.
        /// </summary>
        private bool showing;

        public SztMainWindow()
        {
            Text = "SCHULzeit";
            ClientSize = new Size(900, 620);
            Controls.Add(tabs);
            Controls.Add(menu);
            MainMenuStrip = menu;

            // A tab picked by the user selects its project's context. A tab whose Tag is not an
            // SztProjectViewModel, such as the welcome page, does nothing.
            tabs.SelectedIndexChanged += (s, e) => { if (!showing) { (tabs.SelectedTab?.Tag as SztProjectViewModel)?.ProjectContext?.Select(); } };
            // Polls every registered command item instead of reacting to events, so enabled and
            // checked states can lag by up to one interval.
            timer.Tick += (s, e) => SztViews.RefreshCommands();
        }

        #endregion

        #region Pages

        /// <summary>
        /// Builds one menu per command set. Its label is the Label_&lt;set name&gt; resource, or
        /// the bare set name if that resource is missing. After that, any property change of the
        /// model updates the title and the active tab, and any children change syncs the tab pages.
        /// The timer starts only here, so nothing is polled before a model exists.
        /// </summary>
        public void Attach(SztMainViewModel model)
        {
            this.model = model;

            foreach (var set in model.Commands.Sets)
            {
                var item = new ToolStripMenuItem(GetResourceString("Label_" + set.Name, set.Name));
                foreach (var command in set.Commands)
                { item.DropDownItems.Add(SztViews.CommandItem(new ToolStripMenuItem(), command)); }
                menu.Items.Add(item);
            }

            model.PropertyChanged += (s, e) => ShowTitle();
            model.ChildrenChanged += (s, name) => ShowPages();

            ShowPages();
            ShowTitle();
            timer.Start();
        }

        private void ShowTitle()
        {
            Text = Convert.ToString(model["Title"]);
            // Tabs are matched to pages by reference through Tag. If the active page has no tab,
            // the current selection stays.
            var active = tabs.TabPages.Cast<TabPage>().FirstOrDefault(t => t.Tag == model.ActivePage);
            showing = true;
            if (active != null)
            { tabs.SelectedTab = active; }
            showing = false;
        }

        private void ShowPages()
        {
            var pages = model.GetChildren("Pages").ToList();

            // ToList takes a snapshot so that TabPages can change inside the loop. Each tab whose
            // page is no longer among the model's pages is removed.
            foreach (var tab in tabs.TabPages.Cast<TabPage>().Where(t => !pages.Contains(t.Tag)).ToList())
            {
                //Mono verträgt das Entfernen der gewählten Registerkarte nicht: erst eine andere wählen
                if (tabs.SelectedTab == tab && tabs.TabCount > 1)
                { tabs.SelectedIndex = tabs.SelectedIndex == 0 ? 1 : tabs.SelectedIndex - 1; }
                tabs.TabPages.Remove(tab);
                // Disposing lets the page's title handler, which is never unsubscribed, see
                // IsDisposed and leave the tab alone.
                tab.Dispose();
            }

            // Adds a tab, in model order, for each page that has none and selects it, so a newly
            // opened page becomes the visible one. The showing flag keeps its context from being
            // selected by the handler.
            foreach (var page in pages.Where(p => !tabs.TabPages.Cast<TabPage>().Any(t => t.Tag == p)))
            {
                var tab = new TabPage { Tag = page, Text = Convert.ToString(page["Title"]) };
                tab.Controls.Add(SztViews.Create(page));
                page.PropertyChanged += (s, e) => { if (!tab.IsDisposed) { tab.Text = Convert.ToString(page["Title"]); } };
                showing = true;
                tabs.TabPages.Add(tab);
                tabs.SelectedTab = tab;
                showing = false;
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Cancel is set after the base call has raised FormClosing, so the controller's answer
            // overrides whatever any handler set.
            e.Cancel = !SztAppController.GetInstance().CanShutdown();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Polling stops first, so no command is re-evaluated while the controller shuts down.
            timer.Stop();
            SztAppController.GetInstance().Shutdown();
            base.OnFormClosed(e);
        }

        #endregion

        #region IUIMediator

        public string ApplicationPath => Application.StartupPath;

        /// <summary>
        /// With no separate default, a missing key shows the key itself.
        /// </summary>
        public string GetResourceString(string key) => GetResourceString(key, key);

        public string GetResourceString(string key, string defaultValue) => strings.GetString(key) ?? defaultValue;

        public bool ConfirmMessage(string caption, string text, MessageType type)
        {
            return MessageBox.Show(this, text, caption, MessageBoxButtons.YesNo, MessageIcon(type)) == DialogResult.Yes;
        }

        /// <summary>
        /// Asks a Yes/No/Cancel question. The method returns true only for Yes, and cancel is true
        /// only for Cancel, so No gives false with cancel false.
        /// </summary>
        public bool ConfirmMessage(string caption, string text, out bool cancel, MessageType type)
        {
            var result = MessageBox.Show(this, text, caption, MessageBoxButtons.YesNoCancel, MessageIcon(type));
            cancel = result == DialogResult.Cancel;
            return result == DialogResult.Yes;
        }

        public void ShowMessage(string caption, string text, MessageType type)
        {
            MessageBox.Show(this, text, caption, MessageBoxButtons.OK, MessageIcon(type));
        }

        public bool OpenFile(string filterName, string extension, out string filePath)
        {
            return FileDialog(new OpenFileDialog(), filterName, extension, out filePath);
        }

        public bool SaveFile(string filterName, string extension, out string filePath)
        {
            return FileDialog(new SaveFileDialog(), filterName, extension, out filePath);
        }

        public void ApplicationBringToFront() => Activate();

        /// <summary>
        /// Refreshes all command items and re-reads the fields of every page. For project pages it
        /// also re-reads the view model that their navigation currently shows.
        /// </summary>
        public void RefreshAll()
        {
            SztViews.RefreshCommands();
            foreach (var page in model.GetChildren("Pages"))
            {
                page.UpdateFields();
                (page as SztProjectViewModel)?.Navigation.Current.UpdateFields();
            }
        }

        public void ShowHelp()
        {
            var activation = SztAppController.GetInstance().Activation;
            // The caption joins the help label with the years of the controller's activation.
            ShowMessage(GetResourceString("Label_CmdHelp") + " - SCHULzeit " + activation.Years, GetResourceString("Message_Help"), MessageType.Information);
        }

        public void ApplicationExit() => Close();

        private static MessageBoxIcon MessageIcon(MessageType type)
        {
            switch (type)
            {
                case MessageType.Question: return MessageBoxIcon.Question;
                case MessageType.Exclamation: return MessageBoxIcon.Exclamation;
                case MessageType.Error: return MessageBoxIcon.Error;
                // Information, and any value not listed above, map to the information icon.
                default: return MessageBoxIcon.Information;
            }
        }

        /// <summary>
        /// Disposes the dialog it is given and offers a single extension. For example, filterName
        /// "Text" with extension "txt" gives the filter "Text (*.txt)|*.txt". filePath is null
        /// unless the user confirms with OK.
        /// </summary>
        private bool FileDialog(FileDialog dialog, string filterName, string extension, out string filePath)
        {
            using (dialog)
            {
                dialog.Filter = $"{filterName} (*.{extension})|*.{extension}";
                dialog.DefaultExt = extension;
                var ok = dialog.ShowDialog(this) == DialogResult.OK;
                filePath = ok ? dialog.FileName : null;
                return ok;
            }
        }

        #endregion
    }
}
