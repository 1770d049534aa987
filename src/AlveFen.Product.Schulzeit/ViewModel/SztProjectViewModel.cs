/*
 * Presents an open project. On creation it takes the project's parent context as its MVC context,
 * builds the tasks, options and vocabulary child view models, refreshes its fields and title, and
 * then navigates to the tasks view. A project change triggers a full refresh, while a context
 * change only re-notifies Title.
 */
using AlveFen.Common;
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Schulzeit.Controller;
using AlveFen.Product.Schulzeit.Model;

namespace AlveFen.Product.Schulzeit.ViewModel
{
	public class SztProjectViewModel : RichViewModel, IMvcObserver<SztProject>, IMvcObserver<SztProjectContext>
	{
		public SztProjectContext ProjectContext => AsDynamic.Observable.Parent;

		public MvcViewModelNavigation Navigation { get; private set; }

		protected override void OnCreate()
		{
			base.OnCreate();

			MvcContext = (SztProjectContext)((SztProject)Observable).Parent;
			Navigation = new MvcViewModelNavigation(this);

			// Title is injected from the context's file name, so NotifyField("Title") in the
			// context observer can refresh it without a full Refresh.
			RegisterValueInjection("Title", (p, v) => p.Observable.ProjectContext.FileName);

			AsDynamic.CloseCommand = new SztProjectCommand("CmdDocumentClose") { TargetObject = this };
			AsDynamic.ClosePageCommand = new SztCommonCommand("CmdPageClose") { TargetObject = this };

			UpdateSingle<SztTasksViewModel>("Tasks", Observable);
			UpdateSingle<SztOptionsViewModel>("Options", Observable);
			UpdateSingle<SztVocabularyViewModel>("Vocabulary", Observable);

			Refresh();
			Navigation.NavigateChild(typeof(SztTasksViewModel));
		}

		void Refresh()
		{
			UpdateFields();

			AsDynamic.Title = ProjectContext.FileName;

			(Parent as SztMainViewModel)?.RefreshTitle();
		}

		void IMvcObserver<SztProject>.Update(SztProject observable, MvcObservableStatus status, object details)
		{
			if (observable == Observable && status == MvcObservableStatus.Changed)
				Refresh();
		}

		void IMvcObserver<SztProjectContext>.Update(SztProjectContext observable, MvcObservableStatus status, object details)
		{
			// This matches on the context's project rather than on the context itself, because
			// Observable is the project.
			if (observable.Project == Observable && status == MvcObservableStatus.Changed)
				NotifyField("Title");
		}
	}
}
