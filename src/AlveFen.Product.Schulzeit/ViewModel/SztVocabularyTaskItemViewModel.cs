/*
 * Item view model that adds no behaviour; OnCreate only calls the base.
 */
using AlveFen.Common.Mvc;

namespace AlveFen.Product.Schulzeit.ViewModel {
    public class SztVocabularyTaskItemViewModel : RichViewModel
    {
        protected override void OnCreate()
        {
            base.OnCreate();
        }        
    }
}
