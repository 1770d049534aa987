/*
 * Vocabulary exercise: items are drawn from the project's active vocabulary, and their count is
 * capped by the project's vocabulary options.
 */
using AlveFen.Common.App;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Schulzeit.ViewModel;
using System.Linq;

namespace AlveFen.Product.Schulzeit.Model
{
    [Entity(Usage = MetaUsage.All)]
    public class SztVocabularyTask : SztTask
    {
        public override string Caption => Common.App.AppController.GetInstance().UIMediator.GetResourceString("Label_Vocabulary", "");

        public int GetVocabularyCount()
        {
            return GetSomeParent<SztProject>().Vocabulary.Items.Where(i => i.Active).Count();
        }

        /// <summary>
        /// The smaller of the configured ItemCount and the active entry count: 20 configured with
        /// 12 active entries expects 12.
        /// </summary>
        public override int GetExpectedItemCount()
        {
            var count = GetSomeParent<SztProject>().VocabularyOptions.ItemCount;

            if (count > GetVocabularyCount())
                count = GetVocabularyCount();

            return count;
        }

        public override SztTaskItem InsertItem()
        {
            var item = MetaSession.InsertReferenceInstance<SztVocabularyTaskItem>(this);
            item.GenerateRandom();
            return item;
        }

        /// <summary>
        /// With no active entries the download command runs first and the expected count is
        /// recomputed; the task may start only if active entries exist afterwards.
        /// </summary>
        public override bool CheckConditions()
        {
            if (GetVocabularyCount() == 0)
            {
                SztMainViewModel.GetInstance().Commands["Vocabulary"]["CmdDownload"].Execute(true);
                RefreshExpectedItemCount();
            }

            return GetVocabularyCount() > 0;
        }
    }
}
