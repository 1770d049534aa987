/*
 * Single vocabulary question: a random, not yet used active entry is chosen, its word is spoken on
 * start, and the answer held in CurrentResult is compared with it when time runs out.
 * EncryptedSentence shows the example sentence with the word masked.
 */
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.Product.Schulzeit.ViewModel;
using System;
using System.Linq;
using System.Speech.Synthesis;

namespace AlveFen.Product.Schulzeit.Model
{
    [Entity(Usage = MetaUsage.All)]
    public class SztVocabularyTaskItem : SztTaskItem
    {
        public override int EstimatedTime => GetSomeParent<SztProject>().VocabularyOptions.DurationPerItem;

        [Column(Usage = MetaUsage.All)]
        public string Result { get; protected set; }

        [Column(Usage = MetaUsage.All)]
        public string Sentence { get; protected set; }

        [Column(Usage = MetaUsage.AllExceptBackup)]
        public string EncryptedSentence { get; protected set; }

        [Column(Usage = MetaUsage.AllExceptBackup)]
        public string CurrentResult { get; protected set; }

        [Column(Usage = MetaUsage.All)]
        public string FinalResult { get; protected set; }

        public void GenerateRandom()
        {
            // Entries already used as Result by another item of the same task are excluded; when
            // none remain, Result and Sentence stay unset.
            var item = Randomize(from vi in GetSomeParent<SztProject>().Vocabulary.Items.Where(i => i.Active)
                        where !(Parent as SztVocabularyTask).Items.Cast<SztVocabularyTaskItem>().Any(ti => ti.Result == vi.Value)
                        select vi);

            if (item != null)
                this.Change(() => { Result = item.Value; Sentence = item.Sentence; });
        }

        public override void Start()
        {
            base.Start();
            SpeakResult();
        }

        public void SpeakResult()
        {
            SztSpeechSynthesizer.GetInstance().SpeakAsync(Result);
        }

        public void SpeakSentence()
        {
            SztSpeechSynthesizer.GetInstance().SpeakAsync(Sentence);
        }

        /// <summary>
        /// The typed answer is frozen into FinalResult and spoken synchronously; the match is exact
        /// and case-sensitive, and an empty Result never counts as solved.
        /// </summary>
        protected override bool Validate()
        {
            FinalResult = CurrentResult;
            SztSpeechSynthesizer.GetInstance().Speak(FinalResult);
            return Result == FinalResult && !string.IsNullOrEmpty(Result);
        }

        protected override void DoCompute()
        {
            base.DoCompute();

            if (CurrentResult != null)
                CurrentResult = CurrentResult.Trim();

            EncryptedSentence = EncryptSentence(Sentence, Result);
        }

        /// <summary>
        /// Punctuation at the segment's ends is ignored for the match: "dog." with word dog becomes
        /// "???.", while "dogs" stays unchanged.
        /// </summary>
        static private string EncryptWord(string segment, string word) 
        {
            if (segment.Trim(segment.Where(s => !char.IsLetterOrDigit(s)).ToArray()) == word)
                return segment.Replace(word, "???");
            else
                return segment;
        }

        /// <summary>
        /// Null or empty sentences pass through; otherwise each space-separated segment is masked
        /// on its own and rejoined with spaces.
        /// </summary>
        static private string EncryptSentence(string sentence, string word)
        {
            if (string.IsNullOrEmpty(sentence))
                return sentence;

            var parts = sentence.Split(new char[] { ' ' });
            return string.Join(" ", parts.Select(p => EncryptWord(p, word)));
        }
    }
}
