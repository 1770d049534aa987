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
                case CmdSpeakWord: var svts = ProjectContext.Selected.SelectSingle<SztVocabularyTask>(); var stit = svts?.CurrentItem as SztVocabularyTaskItem; return stit != null && !string.IsNullOrEmpty(stit.Result) && !stit.IsFinished;
                case CmdSpeakSentence: var svtz = ProjectContext.Selected.SelectSingle<SztVocabularyTask>(); var ztit = svtz?.CurrentItem as SztVocabularyTaskItem; return ztit != null && !string.IsNullOrEmpty(ztit.Result) && !ztit.IsFinished;

                default:
                    return false;
            }
        }

        protected override void DoExecute()
        {
            switch (Key)
            {
                case CmdNewVocabularyTask:
                    ProjectContext.UnSelectAll(typeof(SztTask));
                    ProjectContext.Select(
                        ProjectContext.MetaSession.InsertReferenceInstance<SztVocabularyTask>(
                        ProjectContext.Project));

                    DispatchUI(new Action(() =>
                    {
                        CommandSet["Navigate"]["CmdNavigateToTask"].Execute();
                        CommandSet["Task"]["CmdStart"].Execute();
                    }));

                    break;

                case CmdSpeakWord:
                    var svts = ProjectContext.Selected.SelectSingle<SztVocabularyTask>();
                    SztVocabularyTaskItem stit = svts?.CurrentItem as SztVocabularyTaskItem;
                    stit?.SpeakResult();
                    break;

                case CmdSpeakSentence:
                    var svtz = ProjectContext.Selected.SelectSingle<SztVocabularyTask>();
                    var ztit = svtz?.CurrentItem as SztVocabularyTaskItem;
                    ztit?.SpeakSentence();
                    break;
            }
        }

        #endregion
    }
}
