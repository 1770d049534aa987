/*
 * Mirrors changes to math and vocabulary option objects into two named child view model slots, one
 * for each kind of option.
 */
using AlveFen.Common;
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Schulzeit.Model;

namespace AlveFen.Product.Schulzeit.ViewModel
{
	public class SztOptionsViewModel : RichViewModel, IMvcObserver<SztMathOptions>, IMvcObserver<SztVocabularyOptions>
	{
		void IMvcObserver<SztMathOptions>.Update(SztMathOptions observable, MvcObservableStatus status, object details)
		{
			// Notifications for options owned by another model are ignored, so only this model's
			// own options fill the slot.
			if (observable.Parent == Observable)
				UpdateSingle<MvcViewModel>("MathOptions", observable, status);
		}

		void IMvcObserver<SztVocabularyOptions>.Update(SztVocabularyOptions observable, MvcObservableStatus status, object details)
		{
			if (observable.Parent == Observable)
				UpdateSingle<MvcViewModel>("VocabularyOptions", observable, status);
		}
	}
}
