/*
 * Per-project vocabulary settings: ItemCount, default 20, caps how many items a vocabulary task
 * expects; DurationPerItem, default 20, is each item's EstimatedTime in seconds.
 */
using AlveFen.Common.Objects;
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;

namespace AlveFen.Product.Schulzeit.Model
{
    [Entity(Usage = MetaUsage.All)]
    public class SztVocabularyOptions : DataObject
    {
        [Column(Usage = MetaUsage.All), InitValue(20)]
        public int ItemCount { get; protected set; }

        [Column(Usage = MetaUsage.All), InitValue(20)]
        public int DurationPerItem { get; protected set; }
    }
}
