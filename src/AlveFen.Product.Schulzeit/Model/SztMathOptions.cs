/*
 * Holds the persisted settings for generated arithmetic exercises: how many items there are, the
 * time per item, and for each operation an on/off switch, a maximum value and, for plus and minus,
 * a carrying flag. The multiplication and division series are kept as integer lists. Protected
 * string columns persist them by joining the lists with ", " and parsing the text back.
 * ActiveOperations turns the four switches into the set of operations that item generation draws
 * from.
 */
using AlveFen.Common.Objects;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.MetaUtils.ExtApi;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Product.Schulzeit.Model
{
	[Entity]
	public class SztMathOptions : DataObject
	{
		public SztMathOptions()
		{
			// The string setters call Clear and Add on these lists, so the lists must exist before
			// loading assigns the string columns.
			MultiplicationSeries = new List<int>();
			DivisionSeries = new List<int>();
		}

		[Column(IsPersistent = true), InitValue(20)]
		public int ItemCount { get; protected set; }

		[Column(IsPersistent = true), InitValue(20)]
		public int DurationPerItem { get; protected set; }

		[Column(IsPersistent = true), InitValue(true)]
		public bool SummationActive { get; protected set; }

		[Column(IsPersistent = true), InitValue(100)]
		public int SummationMaxValue { get; protected set; }

		[Column(IsPersistent = true), InitValue(false)]
		public bool SummationCarrying { get; protected set; }

		[Column(IsPersistent = true), InitValue(true)]
		public bool SubtractionActive { get; protected set; }

		[Column(IsPersistent = true), InitValue(100)]
		public int SubtractionMaxValue { get; protected set; }

		[Column(IsPersistent = true), InitValue(false)]
		public bool SubtractionCarrying { get; protected set; }

		[Column(IsPersistent = true), InitValue(true)]
		public bool MultiplicationActive { get; protected set; }

		[Column(IsPersistent = true), InitValue(100)]
		public int MultiplicationMaxValue { get; protected set; }

		public List<int> MultiplicationSeries { get; private set; }

		/// <summary>
		/// The setter splits on commas and drops empty entries. It silently skips entries that
		/// int.Parse rejects, such as non-numbers or overflowing values, and skips duplicates, then
		/// sorts the list. For example, "3, 1, x, 3" gives [1, 3]. The getter joins the list in its
		/// current order.
		/// </summary>
		[Column(ValuePropertyName = "MultiplicationSeries", IsPersistent = true), InitValue("1, 2, 3, 4, 5, 6, 7, 8, 9")]
		protected string MultiplicationSeriesString
		{
			get
			{
				return $"{String.Join(", ", MultiplicationSeries)}";
			}
			set
			{
				MultiplicationSeries.Clear();
				foreach (string srcInt in value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					try
					{
						var i = int.Parse(srcInt);
						if (!MultiplicationSeries.Contains(i))
						{
							MultiplicationSeries.Add(i);
						}
					}
					catch
					{
						// Nix, nur verschlucken
					}
				}
				MultiplicationSeries.Sort();
			}
		}

		[Column(IsPersistent = true), InitValue(true)]
		public bool DivisionActive { get; protected set; }

		[Column(IsPersistent = true), InitValue(100)]
		public int DivisionMaxValue { get; protected set; }

		public List<int> DivisionSeries { get; private set; }

		[Column(ValuePropertyName = "DivisionSeries", IsPersistent = true), InitValue("1, 2, 3, 4, 5, 6, 7, 8, 9")]
		protected string DivisionSeriesString
		{
			get
			{
				// Unlike the multiplication getter, this one orders the values ascending itself
				// instead of relying on the list order.
				return $"{String.Join(", ", DivisionSeries.OrderBy(i => i))}";
			}
			set
			{
				DivisionSeries.Clear();
				foreach (string srcInt in value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					try
					{
						var i = int.Parse(srcInt);
						if (!DivisionSeries.Contains(i))
						{
							DivisionSeries.Add(i);
						}
					}
					catch
					{
						// Nix, nur verschlucken
					}
				}
				DivisionSeries.Sort();
			}
		}

		/// <summary>
		/// The iterator is re-run on each enumeration, so it always reflects the current switches.
		/// The order is fixed: summation, subtraction, multiplication, division. It yields nothing
		/// when all four switches are off, and SztMathTask.CheckConditions tests for exactly that
		/// case.
		/// </summary>
		public IEnumerable<SztMathOperation> ActiveOperations
		{
			get
			{
				if (SummationActive)
					yield return SztMathOperation.Summation;
				if (SubtractionActive)
					yield return SztMathOperation.Subtraction;
				if (MultiplicationActive)
					yield return SztMathOperation.Multiplication;
				if (DivisionActive)
					yield return SztMathOperation.Division;
			}
		}
	}
}
