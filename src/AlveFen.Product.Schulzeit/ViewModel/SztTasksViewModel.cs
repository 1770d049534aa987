/*
 * Keeps the Tasks collection of child task view models in step with changes to tasks owned by the
 * observed model, and registers CurrentItem as a reference injection over Tasks.
 */
using AlveFen.Common;
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Schulzeit.Model;

namespace AlveFen.Product.Schulzeit.ViewModel
{
	public class SztTasksViewModel : RichViewModel, IMvcObserver<SztTask>
	{
		void IMvcObserver<SztTask>.Update(SztTask observable, MvcObservableStatus status, object details)
		{
			if (observable.Parent == Observable)
				Update<SztTaskViewModel>("Tasks", observable, status, details);
		}

		protected override void OnCreate()
		{
			base.OnCreate();

			RegisterReferenceInjection("CurrentItem", "Tasks");
		}
	}
}
