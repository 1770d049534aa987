/*
 * Base entity for a single timed exercise step. Start stamps the start time and sets Pending; the
 * owning task then calls Continue repeatedly, which raises RemainingTimeChanged on the UI
 * dispatcher whenever the whole-second countdown changes and calls Solve once it reaches zero.
 * Solve asks the subclass's Validate, stores success or failure and announces it by speech.
 */
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.Threading;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Speech.Synthesis;

namespace AlveFen.Product.Schulzeit.Model
{
    [Entity(Usage = MetaUsage.All)]
    public abstract class SztTaskItem : AlveFen.Common.Objects.DataObject
    {
        static private Random random = new Random();

        private int priorRemainingTime;
        private DateTime startTime;
        public event EventHandler RemainingTimeChanged;

        [Column(Usage = MetaUsage.All)]
        public SztSolveState SolveState { get; protected set; }

        [Column(Usage = MetaUsage.AllExceptBackup)]
        public int RemainingTime
        {
            get
            {
                if (SolveState != SztSolveState.Pending)
                    return 0;

                // One second is added before truncation: with EstimatedTime 20 and 5.3 s elapsed,
                // 15.7 becomes 15; at 20.5 s the value 0.5 becomes 0.
                var time = EstimatedTime - (DateTime.Now - startTime).Duration().TotalSeconds + 1;

                if (time > 0)
                    return (int)time;
                else
                    return 0;
            }
        }

        [Column(Usage = MetaUsage.AllExceptBackup)]
        public bool IsFinished => SolveState == SztSolveState.Successful || SolveState == SztSolveState.Failed;

        public abstract int EstimatedTime { get; }

        public virtual void Reset()
        {
            SolveState = SztSolveState.None;
            priorRemainingTime = 0;
            RefreshObserver();
        }

        public virtual void Start()
        {
            startTime = DateTime.Now;
            SolveState = SztSolveState.Pending;
            RefreshObserver();
        }

        public void Continue()
        {
            // Here solving only happens once the countdown has expired while the item is still
            // pending.
            if (RemainingTime == 0 && SolveState == SztSolveState.Pending)
                Solve();
            else if(priorRemainingTime != RemainingTime)
            {
                UIDispatcher.GetInstance().InvokeSilent(() =>
                {
                    RemainingTimeChanged?.Invoke(this, EventArgs.Empty);
                }, false);
            }

            // Stored after every call so the event fires only when the second value changes.
            priorRemainingTime = RemainingTime;
        }

        public void Solve()
        {
            SolveState = Validate() ? SztSolveState.Successful : SztSolveState.Failed;

            switch (SolveState)
            {
                case SztSolveState.Successful:
                    SztSpeechSynthesizer.GetInstance().SpeakAsync(Common.App.AppController.GetInstance().UIMediator.GetResourceString("Label_Successful", ""));
                    break;
                case SztSolveState.Failed:
                    SztSpeechSynthesizer.GetInstance().SpeakAsync(Common.App.AppController.GetInstance().UIMediator.GetResourceString("Label_Failed", ""));
                    break;
            }

            RefreshObserver();
        }

        protected abstract bool Validate();

        protected int Randomize(int maxValue)
        {
            return Randomize(0, maxValue);
        }

        /// <summary>
        /// Random.Next excludes its upper bound, hence maxValue + 1; Randomize(3) yields 0 to 3.
        /// </summary>
        protected int Randomize(int minValue, int maxValue)
        {
            var value = random.Next(minValue, maxValue + 1);

            if (value > maxValue)
                value = maxValue;

            return value;
        }

        /// <summary>
        /// An empty sequence returns default(T); otherwise each element is picked with equal chance
        /// via Randomize(Length - 1).
        /// </summary>
        protected T Randomize<T>(IEnumerable<T> values)
        {
            var vs = values.ToArray();

            if (vs.Length == 0)
                return default(T);

            return vs[Randomize(vs.Length - 1)];
        }

        /// <summary>
        /// Elements not of type T are dropped before the pick.
        /// </summary>
        protected T Randomize<T>(Array array)
        {
            return Randomize<T>(array.OfType<T>());
        }
    }
}
