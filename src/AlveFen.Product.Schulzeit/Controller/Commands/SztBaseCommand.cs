/*
 * Base for the product's commands, resolving their project context and offering a localized delete
 * confirmation.
 */
using AlveFen.Common.App;
using AlveFen.Common.Mvc;

namespace AlveFen.Product.Schulzeit.Controller
{
    public abstract class SztBaseCommand : RichCommand
    {
        public SztBaseCommand(string key)
            : base(key)
        {
        }

        /// <summary>
        /// Hides the base property: a target that is a project context wins, then the MVC context
        /// if it has a meta session, otherwise null.
        /// </summary>
        public new SztProjectContext ProjectContext
        {
            get
            {
                if (TargetObject is SztProjectContext)
                    return TargetObject as SztProjectContext;
                else if (MvcContext != null && MvcContext.MetaSession != null && MvcContext is SztProjectContext)
                    return MvcContext as SztProjectContext;
                else
                    return null;
            }
        }

        /// <summary>
        /// The caption comes from the given key and the question from a fixed key; returns the
        /// user's answer.
        /// </summary>
        protected bool AskDeleteEntry(string captionResourceKey)
        {
            var caption = UIMediator.GetResourceString(captionResourceKey, "");
            var ask = UIMediator.GetResourceString("Message_Ask_Delete_Item", "");
            return UIMediator.ConfirmMessage(caption, ask, MessageType.Question);
        }
    }
}
