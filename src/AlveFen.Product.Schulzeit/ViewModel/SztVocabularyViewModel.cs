/*
 * Mirrors vocabulary items into the "Items" collection, forwarding only those whose parent is the
 * observed project's Vocabulary.
 */
using AlveFen.Common.Mvc;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Schulzeit.Model;

namespace AlveFen.Product.Schulzeit.ViewModel {
    public class SztVocabularyViewModel : RichViewModel, IMvcObserver<SztVocabularyItem>
    {
        void IMvcObserver<SztVocabularyItem>.Update(SztVocabularyItem observable, MvcObservableStatus status, object details)
        {
            // The cast throws InvalidCastException if Observable is not a SztProject.
            if (observable.Parent == ((SztProject)Observable).Vocabulary)
                Update<MvcViewModel>("Items", observable, status, details);
        }        
    }
}
