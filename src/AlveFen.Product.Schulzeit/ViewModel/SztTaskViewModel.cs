/*
 * Keeps a task view model in step with its task and that task's items. Item notifications are
 * passed into the "Items" collection as the view model type matching the item's kind, and task or
 * item changes make the injected "AtWork" value re-evaluate. Creating or deleting an item attaches
 * or detaches a remaining-time handler that refreshes the current item's "RemainingTime" field.
 * OnCreate registers the injections for AtWork, the per-item solve state colour and the
 * CurrentItem reference.
 */
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Schulzeit.Model;
using System;

namespace AlveFen.Product.Schulzeit.ViewModel {
    public class SztTaskViewModel : RichViewModel, IMvcObserver<SztTask>, IMvcObserver<SztTaskItem>
    {
        void IMvcObserver<SztTaskItem>.Update(SztTaskItem observable, MvcObservableStatus status, object details)
        {
            // Items whose parent is another task are ignored entirely.
            if (observable.Parent == Observable)
            {
                // An item that is neither a math nor a vocabulary item is not forwarded to Items,
                // but the status handling below still applies.
                if (observable is SztMathTaskItem)
                    Update<SztMathTaskItemViewModel>("Items", observable, status, details);
                if (observable is SztVocabularyTaskItem)
                    Update<SztVocabularyTaskItemViewModel>("Items", observable, status, details);
                if (status == MvcObservableStatus.Changed)
                    NotifyField("AtWork", false);

                // Subscribing on Created and unsubscribing on Deleted ties the handler to the
                // item's lifetime, so deleted items stop triggering refreshes.
                switch (status)
                {
                    case MvcObservableStatus.Created:
                        observable.RemainingTimeChanged += OnRemainingTimeChanged;
                        break;
                    case MvcObservableStatus.Deleted:
                        observable.RemainingTimeChanged -= OnRemainingTimeChanged;                        
                        break;
                }
            }
        }

        void IMvcObserver<SztTask>.Update(SztTask observable, MvcObservableStatus status, object details)
        {
            if (observable == Observable)
                NotifyField("AtWork", false);                      
        }

        protected override void OnCreate()
        {        
            base.OnCreate();
            // AtWork is true only when there is a current item and it is not finished.
            RegisterValueInjection("AtWork", (p, v) => p.CurrentItem != null && !p.CurrentItem.IsFinished);
            RegisterValueInjection("Items.SolveStateColor", (p, v) =>
            {
                // The cast assumes every Items element observes a SztTaskItem; Successful, Failed
                // and any other state each map to one fixed value.
                switch (((SztTaskItem)p.Observable).SolveState)
                {
                    case SztSolveState.Successful:
                        return 0x8000;
                    case SztSolveState.Failed:
                        return 0xFF;
                    default:
                        return 0xFFFFFF;
                }
            });
            RegisterReferenceInjection("CurrentItem", "Items", true);
        }

        private void OnRemainingTimeChanged(object sender, EventArgs args)
        {
            // The sender is not checked, so a change on any item refreshes the current item.
            AsDynamic.CurrentItem.UpdateField("RemainingTime");
        }
    }
}
