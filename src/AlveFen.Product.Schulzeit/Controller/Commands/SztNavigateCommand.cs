/*
 * One command class serves four navigation keys, and the key given to the constructor picks the
 * branch in every switch. NavigationType maps a key to the view-model type it leads to. Navigation
 * finds the navigation stack owned by the SztProjectViewModel that observes the MVC context.
 * IsChecked, DoCanExecute and DoExecute then compare the current page with that type, or move to
 * it. A command set only contains these commands after Register has added them.
 */
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Schulzeit.Model;
using AlveFen.Product.Schulzeit.ViewModel;
using System;
using System.Linq;

namespace AlveFen.Product.Schulzeit.Controller
{
    public class SztNavigateCommand : SztBaseCommand
    {
        #region Constructor

        public SztNavigateCommand(string key) 
            : base(key)
        {
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Maps each key to the view-model type it leads to. Back has no target, so it yields null.
        /// Any other key throws InvalidOperationException, so only the four registered keys can
        /// read this safely.
        /// </summary>
        public Type NavigationType
        {
            get
            {
                switch (Key)
                {
                    case CmdNavigateToOptions: return typeof(SztOptionsViewModel);
                    case CmdNavigateToTask: return typeof(SztTaskViewModel);
                    case CmdNavigateToVocabulary: return typeof(SztVocabularyViewModel);
                    case CmdNavigateBack: return null;

                    default:
                        throw new InvalidOperationException($"Unknown Command {Key}!");
                }
            }
        }

        /// <summary>
        /// Gets navigation from the project view model that observes the MVC context. It returns
        /// null when there is no context or no such observer. SingleOrDefault throws if more than
        /// one SztProjectViewModel observes the context.
        /// </summary>
        public MvcViewModelNavigation Navigation
        {
            get
            {
                if (MvcContext != null)
                {
                    var projectPage = MvcContext.Observers.OfType<SztProjectViewModel>().SingleOrDefault();

                    if (projectPage != null)
                    { return projectPage.Navigation; }
                }

                return null;
            }
        }

        #endregion

        #region Register

        public const string CmdNavigateToOptions = "CmdNavigateToOptions";
        public const string CmdNavigateToVocabulary = "CmdNavigateToVocabulary";
        public const string CmdNavigateToTask = "CmdNavigateToTask";
        public const string CmdNavigateBack = "CmdNavigateBack";

        public override bool IsChecked
        {
            get
            {
                switch (Key)
                {
                    case CmdNavigateBack: return false;
                    // A command is checked only when the current page's type equals the target
                    // type exactly, so a subclass of the target would not count. Back is never
                    // shown as checked.
                    default: return Navigation != null && Navigation.Current.GetType() == NavigationType;
                }
            }
        }

        public static void Register(MvcCommandSet commandSet)
        {
            commandSet.Add(new SztNavigateCommand(CmdNavigateToOptions));
            commandSet.Add(new SztNavigateCommand(CmdNavigateToVocabulary));
            commandSet.Add(new SztNavigateCommand(CmdNavigateToTask));
            commandSet.Add(new SztNavigateCommand(CmdNavigateBack));
        }

        #endregion

        #region Commands

        protected override bool DoCanExecute()
        {
            switch (Key)
            {
                case CmdNavigateBack:
                    // Back is refused while the current page is a task view whose task is running,
                    // so stepping back cannot leave a running task.
                    return Navigation != null && Navigation.CanNavigateBack() &&
                        !(Navigation.Current is SztTaskViewModel && ((SztTask)Navigation.Current.Observable).IsRunning);

                case CmdNavigateToTask:
                    // Task navigation needs a current page of another type and a selected task
                    // view model. For example, when the task page is already shown this yields
                    // false whatever is selected.
                    return Navigation != null && Navigation.Current.GetType() != NavigationType 
                         ? ProjectContext.SelectedTaskViewModel != null
                         : false;

                default:
                    return Navigation != null && Navigation.Current.GetType() != NavigationType;
            }
        }

        protected override void DoExecute()
        {
            switch (Key)
            {
                case CmdNavigateBack:
                    Navigation.NavigateBack(1);
                    break;

                case CmdNavigateToTask:
                    // Navigates to the selected task's own view model instance rather than to a
                    // child found by type.
                    Navigation.Navigate(ProjectContext.SelectedTaskViewModel);
                    break;

                case CmdNavigateToVocabulary:
                    // The vocabulary page is looked up by type among the children of the project
                    // view model before navigating to it.
                    Navigation.Navigate(Navigation.FindChild(
                        ProjectContext.ProjectViewModel,
                        typeof(SztVocabularyViewModel), false));
                    break;

                default:
                    // Among the registered keys only options reaches here; it goes through
                    // NavigateChild with the type from NavigationType.
                    Navigation.NavigateChild(NavigationType, true);
                    break;
            }
        }

        #endregion
    }
}
