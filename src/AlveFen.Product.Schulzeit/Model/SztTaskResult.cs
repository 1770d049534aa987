/*
 * Persisted summary of a task run: start and end time, total and reached score, saved time and
 * number of pauses, all mapped as columns for every usage.
 */
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.Common.Objects;
using AlveFen.FFrx.Threading;
using System;

namespace AlveFen.Product.Schulzeit.Model
{ 
    [Entity(Usage = MetaUsage.All)]
    public class SztTaskResult : DataObject
    {
        [Column(Usage = MetaUsage.All)]
        public DateTime StartTime { get; protected set; }

        [Column(Usage = MetaUsage.All)]
        public DateTime EndTime { get; protected set; }

        [Column(Usage = MetaUsage.All)]
        public int TotalScore { get; protected set; }

        [Column(Usage = MetaUsage.All)]
        public int ReachedScore { get; protected set; }

        /// <summary>
        /// SavedTime and PausedTimes have private setters, so only this class can change them.
        /// </summary>
        [Column(Usage = MetaUsage.All)]
        public int SavedTime { get; private set; }

        [Column(Usage = MetaUsage.All)]
        public int PausedTimes { get; private set; }

        public void AddScore(int score, int totalTime, int currentTime)
        {
        }
    }
}
