/*
 * Named list of vocabulary entries that can merge entries from another list.
 */
using AlveFen.Common.Objects;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Product.Schulzeit.Model
{
    [Entity(Usage = MetaUsage.All)]
    public class SztVocabulary : DataObject
    {
        [Column(Usage = MetaUsage.All)]
        public string Description { get; protected set; }

        [OneToMany(Usage = MetaUsage.All, Required = true)]
        public IEnumerable<SztVocabularyItem> Items { get; protected set; }

        public void CopyFrom(SztVocabulary vocabulary, bool allowDuplicates)
        {
            foreach (var item in vocabulary.Items)
            {
                // Duplicates are detected by exact Value comparison; only Value and Sentence carry
                // over through the item's CopyFrom.
                if (allowDuplicates || !Items.Any(i => i.Value == item.Value))
                {
                    MetaSession.InsertReferenceInstance<SztVocabularyItem>(this, i => i.CopyFrom(item));
                }
            }
        }
    }
}
