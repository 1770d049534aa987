/*
 * Base entity for a timed exercise built from generated items, persisted with its items and
 * results. Start checks preconditions, then runs a long-running background loop that creates one
 * item at a time through InsertItem, drives it with Continue until it finishes, and repeats until
 * the expected count is reached or Stop is called. The running event is the state shared between
 * that loop, Stop and IsRunning.
 */
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.Product.Schulzeit.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AlveFen.Product.Schulzeit.Model
{
    [Entity(Usage = MetaUsage.All)]
    public abstract class SztTask : AlveFen.Common.Objects.DataObject
    {
        private ManualResetEvent running = new ManualResetEvent(false);

        public abstract string Caption { get; }

        [Column(Usage = MetaUsage.All)]
        public string Description { get; protected set; }

        [OneToMany(Usage = MetaUsage.All, Required = true)]
        public IEnumerable<SztTaskItem> Items { get; protected set; }

        [Column(Usage = MetaUsage.All)]
        public int ExpectedItemCount { get; protected set; }

        [OneToOne(Usage = MetaUsage.AllExceptBackup)]
        public SztTaskItem CurrentItem { get; private set; }

        [OneToMany(Usage = MetaUsage.All, Required = true)]
        public IEnumerable<SztTaskResult> Results { get; protected set; }

        public bool IsRunning => running.WaitOne(0);

        /// <summary>
        /// True only with no item in progress, at least ExpectedItemCount items and at least one
        /// item; 20 expected and 20 created gives true, while zero items never counts as finished.
        /// </summary>
        [Column(Usage = MetaUsage.AllExceptBackup)]
        public bool IsFinished => CurrentItem == null && Items.Count() >= ExpectedItemCount && Items.Count() > 0;

        public abstract int GetExpectedItemCount();

        public abstract SztTaskItem InsertItem();

        public abstract bool CheckConditions();

        public void Start()
        {
            if (IsFinished)
                return;

            // A failed precondition shows a localized error and starts nothing.
            if (!CheckConditions())
            {
                var mediator = Common.App.AppController.GetInstance().UIMediator;
                var caption = mediator.GetResourceString("Label_Task", "");
                var conflict = mediator.GetResourceString("Message_Task_Conditions_Conflict", "");
                mediator.ShowMessage(caption, conflict, Common.App.MessageType.Error);
                return;
            }

            var task = new Task(() =>
            {
                running.Set();
                CurrentItem = null;

                // In the loop condition, WaitOne returns at once while the event is set; after
                // Stop resets it, the call waits up to 100 ms and returns false, ending the loop.
                do
                {
                    if (CurrentItem == null)
                    {
                        CurrentItem = InsertItem();
                        RefreshObserver();
                        CurrentItem.Start();
                    }

                    CurrentItem.Continue();

                    // A finished item stays current for two seconds before the next one is
                    // created.
                    if(CurrentItem.IsFinished)
                    {
                        Thread.Sleep(2000);
                        CurrentItem = null;
                    }
                } while(!IsFinished && running.WaitOne(100));

                running.Reset();

                // An item interrupted by Stop is deleted from the session rather than kept among
                // the items.
                if (CurrentItem != null)
                {
                    MetaSession.DeleteReferenceInstance(this, CurrentItem, false, "", MetaUsage.All);
                    CurrentItem = null;
                }

                RefreshObserver();
            }, TaskCreationOptions.LongRunning);

            task.Start();
        }

        public void Stop()
        {
            running.Reset();
        }

        protected override void DoInitialize()
        {
            base.DoInitialize();

            // A count of zero or less is treated as unset and recomputed from
            // GetExpectedItemCount.
            if (ExpectedItemCount <= 0)
                RefreshExpectedItemCount();
        }

        protected override void DoCompute()
        {
            base.DoCompute();

            if (string.IsNullOrEmpty(Description))
                Description = DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString() + " - " + Caption;
        }

        protected void RefreshExpectedItemCount()
        {
            ExpectedItemCount = GetExpectedItemCount();
        }
    }
}
