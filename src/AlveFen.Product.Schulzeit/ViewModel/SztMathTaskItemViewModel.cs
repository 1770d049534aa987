/*
 * A view model whose creation step only runs the base class creation.
 */
using AlveFen.Common.Mvc;

namespace AlveFen.Product.Schulzeit.ViewModel
{
	public class SztMathTaskItemViewModel : RichViewModel
	{
		protected override void OnCreate()
		{
			base.OnCreate();
		}
	}
}
