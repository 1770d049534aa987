/*
 * Collection of vocabularies that can be copied in and merged out.
 */
using AlveFen.Common.Objects;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using System.Collections.Generic;

namespace AlveFen.Product.Schulzeit.Model
{
    [Entity(Usage = MetaUsage.All)]
    public class SztVocabularyPackage : DataObject
    {
        [OneToMany(Usage = MetaUsage.All, Required = true)]
        public IEnumerable<SztVocabulary> Items { get; protected set; }

        /// <summary>
        /// Adds a new child vocabulary holding every entry of the given one, duplicates included.
        /// </summary>
        public void InsertCopyFrom(SztVocabulary vocabulary)
        {
            MetaSession.InsertReferenceInstance<SztVocabulary>(this, voc => voc.CopyFrom(vocabulary, true));
        }

        /// <summary>
        /// Merges all children into the target; by default a value already present there is
        /// skipped.
        /// </summary>
        public void CopyTo(SztVocabulary vocabulary, bool allowDuplicates = false)
        {
            foreach(var item in Items)
            {
                vocabulary.CopyFrom(item, allowDuplicates);
            }
        }
    }
}
