/*
 * Commands for vocabulary tasks create a new task or read aloud the current item's word or
 * sentence. Creating a task also uses other command sets: after inserting and selecting the task,
 * it runs the commands looked up as Navigate/CmdNavigateToTask and Task/CmdStart. Those sets and
 * keys must exist in CommandSet under exactly these names.
 */
using AlveFen.FFrx.Common;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Schulzeit.Model;
using System;
using System.Linq;

namespace AlveFen.Product.Schulzeit.Controller
{
    public class SztVocabularyTaskCommand : SztBaseCommand
    {
        #region Constructor

        public SztVocabularyTaskCommand(string key) 
            : base(key)
        {
        }

        #endregion

        #region Register

        public const string CmdNewVocabularyTask = "CmdNewVocabularyTask";
        public const string CmdSpeakWord = "CmdSpeakWord";
        public const string CmdSpeakSentence = "CmdSpeakSentence";

        public static void Register(MvcCommandSet commandSet)
        {
            commandSet.Add(new SztVocabularyTaskCommand(CmdNewVocabularyTask));
            commandSet.Add(new SztVocabularyTaskCommand(CmdSpeakWord));
            commandSet.Add(new SztVocabularyTaskCommand(CmdSpeakSentence));
        }

        #endregion

        #region Commands

        protected override bool DoCanExecute()
        {
            if (ProjectContext == null)
            { return false; }

            switch (Key)
            {
                case CmdNewVocabularyTask: return true;
                // Speaking needs a selected vocabulary task whose current item is a
                // SztVocabularyTaskItem with a non-empty result that is not finished. If the
                // current item is of another type, the as cast gives null and the command is
                // disabled.
                case CmdSpeakWord: var wordTask = ProjectContext.Selected.SelectSingle<SztVocabularyTask>(); var wordItem = wordTask?.CurrentItem as SztVocabularyTaskItem; return wordItem != null && !string.IsNullOrEmpty(wordItem.Result) && !wordItem.IsFinished;
                case CmdSpeakSentence: var sentenceTask = ProjectContext.Selected.SelectSingle<SztVocabularyTask>(); var sentenceItem = sentenceTask?.CurrentItem as SztVocabularyTaskItem; return sentenceItem != null && !string.IsNullOrEmpty(sentenceItem.Result) && !sentenceItem.IsFinished;

                default:
                    return false;
            }
        }

        protected override void DoExecute()
        {
            switch (Key)
            {
                case CmdNewVocabularyTask:
                    // Clears any task selection first, so the new task is the only selected task
                    // when the task commands below run.
                    ProjectContext.UnSelectAll(typeof(SztTask));
                    ProjectContext.Select(
                        ProjectContext.MetaSession.InsertReferenceInstance<SztVocabularyTask>(
                        ProjectContext.Project));

                    // Navigation and start run through DispatchUI after insertion and selection,
                    // in this order: the task page is shown first, and then the selected new task
                    // is started.
                    DispatchUI(() =>
                    {
                        CommandSet["Navigate"]["CmdNavigateToTask"].Execute();
                        CommandSet["Task"]["CmdStart"].Execute();
                    });

                    break;

                case CmdSpeakWord:
                    // Looks up the task and item again instead of reusing the CanExecute results;
                    // the null-conditional calls make this a no-op when nothing fits.
                    var wordTask = ProjectContext.Selected.SelectSingle<SztVocabularyTask>();
                    SztVocabularyTaskItem wordItem = wordTask?.CurrentItem as SztVocabularyTaskItem;
                    wordItem?.SpeakResult();
                    break;

                case CmdSpeakSentence:
                    var sentenceTask = ProjectContext.Selected.SelectSingle<SztVocabularyTask>();
                    var sentenceItem = sentenceTask?.CurrentItem as SztVocabularyTaskItem;
                    sentenceItem?.SpeakSentence();
                    break;
            }
        }

        #endregion
    }
}
