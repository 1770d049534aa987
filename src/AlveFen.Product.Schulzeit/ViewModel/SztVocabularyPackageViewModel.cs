/*
 * Passes notifications for vocabularies whose parent is the observed package into the "Items"
 * collection as plain view models, and ignores all others.
 */
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Schulzeit.Model;

namespace AlveFen.Product.Schulzeit.ViewModel {
    public class SztVocabularyPackageViewModel : RichViewModel, IMvcObserver<SztVocabulary>
    {
        void IMvcObserver<SztVocabulary>.Update(SztVocabulary observable, MvcObservableStatus status, object details)
        {
            if (observable.Parent == Observable)
                Update<MvcViewModel>("Items", observable, status, details);
        }        
    }
}
