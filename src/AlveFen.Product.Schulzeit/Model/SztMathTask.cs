/*
 * Produces arithmetic items for a project. The expected item count comes from the owning project's
 * math options. Each inserted item is filled with a random problem at once. The task only
 * qualifies when at least one operation is enabled.
 */
using AlveFen.Common.App;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.MetaUtils.ExtApi;
using System.Linq;

namespace AlveFen.Product.Schulzeit.Model
{
	[Entity]
	public class SztMathTask : SztTask
	{
		public override string Caption
		{
			get
			{
				return AppController.GetInstance().UIMediator.GetResourceString("Label_Math");
			}
		}

		public override int GetExpectedItemCount()
		{
			return GetSomeParent<SztProject>().MathOptions.ItemCount;
		}

		public override SztTaskItem InsertItem()
		{
			var item = MetaSession.InsertReferenceInstance<SztMathTaskItem>(this);
			item.GenerateRandom();
			return item;
		}

		public override bool CheckConditions()
		{
			return GetSomeParent<SztProject>().MathOptions.ActiveOperations.Any();
		}
	}
}
