/*
 * Vocabulary entry with its word, an example sentence, an active flag and known misspellings; the
 * misspelling list is persisted as one comma-separated column.
 */
using AlveFen.Common.Objects;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Product.Schulzeit.Model
{
    [Entity(Usage = MetaUsage.All)]
    public class SztVocabularyItem : DataObject
    {
        public SztVocabularyItem()
        {
            MissSpellings = new List<string>();
        }

        [Column(Usage = MetaUsage.All)]
        public string Value { get; protected set; }

        [Column(Usage = MetaUsage.All)]
        public string Sentence { get; protected set; }

        [Column(Usage = MetaUsage.All), InitValue(true)]
        public bool Active { get; protected set; }

        public List<string> MissSpellings { get; private set; }

        /// <summary>
        /// Stored under the MissSpellings field name. The setter splits on commas, trims, and skips
        /// empties and repeats: "teh, teh ,thee" becomes teh and thee, read back as "teh, thee".
        /// </summary>
        [Column(Usage = MetaUsage.All, FieldName = nameof(MissSpellings))]
        protected string MissSpellingsString
        {
            get
            {
                return string.Join(", ", MissSpellings.Distinct());
            }

            set
            {
                MissSpellings.Clear();

                foreach(var miss in value.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries).Select(m => m.Trim()))
                {
                    if (!MissSpellings.Contains(miss))
                        MissSpellings.Add(miss);
                }
            }
        }

        /// <summary>
        /// Only Value and Sentence are copied; Active and the misspellings stay as they are.
        /// </summary>
        public void CopyFrom(SztVocabularyItem item)
        {
            Value = item.Value;
            Sentence = item.Sentence;
        }

        /// <summary>
        /// Leading and trailing whitespace is stripped so exact Value comparisons elsewhere see the
        /// bare word.
        /// </summary>
        protected override void DoCompute()
        {
            base.DoCompute();

            if (Value != null)
                Value = Value.Trim();

            if (Sentence != null)
                Sentence = Sentence.Trim();
        }
    }
}
