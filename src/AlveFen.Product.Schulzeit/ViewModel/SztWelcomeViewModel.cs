/*
 * Prepares the welcome page on creation by registering a localized "Title" value, the shared
 * language view model, a page-close command aimed at this view model and the recent-documents
 * items, all set as dynamic members.
 */
using AlveFen.Common.App;
using AlveFen.Common.Mvc;
using AlveFen.Common.Objects;
using AlveFen.FFrx.Mvc;
using AlveFen.Product.Schulzeit.Controller;

namespace AlveFen.Product.Schulzeit.ViewModel
{
	public class SztWelcomeViewModel : RichViewModel
	{
		protected override void OnCreate()
		{
			base.OnCreate();

			RegisterValueInjection("Title",
				delegate (object p, object v)
				{
					return SztAppController.GetInstance().UIMediator.GetResourceString("Label_Common_Welcome");
				}
				);

			AsDynamic.LanguageViewModel = LanguageViewModel.GetInstance();
			AsDynamic.ClosePageCommand = new SztCommonCommand("CmdPageClose") { TargetObject = this };

			AsDynamic.RecentDocuments = RecentDocuments.GetInstance().Items;
		}
	}
}
