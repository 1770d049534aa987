/*
 * Models one arithmetic exercise: its operation, two operands, the expected Result and the
 * learner's answer. GenerateRandom picks an enabled operation from the project's math options and
 * dispatches to a per-operation generator. Each generator sets Operation, the operands and Result
 * within that operation's maximum, carrying flag or series. Start reads the problem aloud.
 * Validate snapshots CurrentResult into FinalResult, speaks it and compares it with Result.
 * Expression gives the symbol form, used for duplicate checks, and ExpressionToSpeak gives the
 * localized word form.
 */
using AlveFen.Common.App;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.MetaUtils.ExtApi;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AlveFen.Product.Schulzeit.Model
{
	[Entity]
	public class SztMathTaskItem : SztTaskItem
	{
		public override int EstimatedTime
		{
			get
			{
				return GetSomeParent<SztProject>().MathOptions.DurationPerItem;
			}
		}

		[Column(Direction = ParameterDirection.Input, IsPersistent = true)]
		public SztMathOperation Operation { get; protected set; }

		public string OperationAsString
		{
			get
			{
				switch (Operation)
				{
					case SztMathOperation.Summation:
						return "+";
					case SztMathOperation.Subtraction:
						return "-";
					case SztMathOperation.Multiplication:
						return "x";
					case SztMathOperation.Division:
						return "/";
					default:
						throw new InvalidOperationException($"Unknown operation {Operation}");
				}
			}
		}

		public string OperationAsText
		{
			get
			{
				IUIMediator mediator = AppController.GetInstance().UIMediator;
				switch (Operation)
				{
					case SztMathOperation.Summation:
						return mediator.GetResourceString("Label_Math_Plus");
					case SztMathOperation.Subtraction:
						return mediator.GetResourceString("Label_Math_Minus");
					case SztMathOperation.Multiplication:
						return mediator.GetResourceString("Label_Math_MultipliedBy");
					case SztMathOperation.Division:
						return mediator.GetResourceString("Label_Math_DividedBy");
					default:
						throw new InvalidOperationException($"Unknown operation {Operation}");
				}
			}
		}

		[Column(Direction = ParameterDirection.Input, IsPersistent = true)]
		public int Operand1 { get; protected set; }

		[Column(Direction = ParameterDirection.Input, IsPersistent = true)]
		public int Operand2 { get; protected set; }

		/// <summary>
		/// This column is derived from the operands and operation, so it has only a getter.
		/// GenerateRandom compares it across sibling items to avoid repeated problems.
		/// </summary>
		[Column(IsPersistent = true)]
		public string Expression
		{
			get
			{
				return $"{Operand1} {OperationAsString} {Operand2}";
			}
		}

		public string ExpressionToSpeak
		{
			get
			{
				return $"{Operand1} {OperationAsText} {Operand2}";
			}
		}

		[Column(Direction = ParameterDirection.Input, IsPersistent = true)]
		public int Result { get; protected set; }

		/// <summary>
		/// The answer being entered is marked as a system column and is not persistent. Validate
		/// copies it into the persisted FinalResult.
		/// </summary>
		[Column(Direction = ParameterDirection.Input, IsSystem = true)]
		public int? CurrentResult { get; protected set; }

		[Column(Direction = ParameterDirection.Input, IsPersistent = true)]
		public int? FinalResult { get; protected set; }

		public void GenerateRandom()
		{
			int iterations = 0;
			var task = GetSomeParent<SztMathTask>();
			// The loop retries up to 20 times while Result is 0, for example "7 - 7", or while
			// another item of the same task already has an identical Expression. After the 20th
			// attempt, the last problem is kept even if it is still a duplicate or zero.
			do
			{
				iterations++;
				// Operands are reset on every pass, so a generator that returns early because of a
				// non-positive maximum leaves them at 0.
				Operand1 = Operand2 = 0;
				var operation = Randomize(GetSomeParent<SztProject>().MathOptions.ActiveOperations);
				switch (operation)
				{
					case SztMathOperation.Summation:
						GenerateRandomSummation();
						break;
					case SztMathOperation.Subtraction:
						GenerateRandomSubtraction();
						break;
					case SztMathOperation.Multiplication:
						GenerateRandomMultiplication();
						break;
					case SztMathOperation.Division:
						GenerateRandomDivision();
						break;
					default:
						throw new InvalidOperationException($"Unknown operation {operation}");
				}
			} while (iterations < 20 && (Result == 0 || task.Items.Cast<SztMathTaskItem>().Any(item => item != this && item.Expression == Expression)));
		}

		public override void Start()
		{
			base.Start();
			// The problem is read aloud as soon as the item starts.
			SztSpeechSynthesizer.GetInstance().SpeakAsync(ExpressionToSpeak);
		}

		protected override bool Validate()
		{
			FinalResult = CurrentResult;
			SztSpeechSynthesizer.GetInstance().Speak(FinalResult.ToString());
			// GetValueOrDefault turns a missing answer into 0, which would match a Result of 0.
			// The null check therefore rejects an empty answer.
			return Result == FinalResult.GetValueOrDefault() && FinalResult != null;
		}

		private void GenerateRandomSummation()
		{
			Operation = SztMathOperation.Summation;
			var maxValue = GetSomeParent<SztProject>().MathOptions.SummationMaxValue;
			if (maxValue > 0)
			{
				// Each operand is bounded by maxValue / 2 (integer division, 50 for a maximum of
				// 100), so their sum stays within the maximum.
				Operand1 = Randomize(1, maxValue / 2);
				Operand2 = Randomize(1, maxValue / 2);
				if (!GetSomeParent<SztProject>().MathOptions.SummationCarrying)
				{
					// The digits are reversed so that index 0 is the ones place and the two arrays
					// line up by place value.
					var op1 = Operand1.ToString().Reverse().Select(c => int.Parse(c.ToString())).ToArray();
					var op2 = Operand2.ToString().Reverse().Select(c => int.Parse(c.ToString())).ToArray();

					// Only the places that both operands have are checked. While a column sums
					// above 9, one digit is decremented, chosen at random and falling back to the
					// other digit if it is 0, so that no carry occurs. For example, with 47 + 38
					// the ones column could become 7 + 2, giving 47 + 32 = 79.
					for (int i = 0; i < op1.Length && i < op2.Length; i++)
					{
						while (op1[i] + op2[i] > 9)
						{
							switch (Randomize(1, 2))
							{
								case 1:
									if (op1[i] > 0)
										op1[i]--;
									else if (op2[i] > 0)
										op2[i]--;
									break;
								case 2:
									if (op2[i] > 0)
										op2[i]--;
									else if (op1[i] > 0)
										op1[i]--;
									break;
							}
						}
					}
					// Rebuilding through int.Parse drops any leading zero created by decrementing
					// the top digit.
					Operand1 = int.Parse(String.Join("", op1.Reverse()));
					Operand2 = int.Parse(String.Join("", op2.Reverse()));
				}
				Result = Operand1 + Operand2;
			}
		}

		private void GenerateRandomSubtraction()
		{
			Operation = SztMathOperation.Subtraction;
			int maxValue = GetSomeParent<SztProject>().MathOptions.SubtractionMaxValue;
			if (maxValue > 0)
			{
				Operand1 = Randomize(1, maxValue);
				Operand2 = Randomize(1, maxValue);
				// The swap keeps the larger operand first, so the difference is never negative.
				if (Operand2 > Operand1)
				{
					var swap = Operand1;
					Operand1 = Operand2;
					Operand2 = swap;
				}
				if (!GetSomeParent<SztProject>().MathOptions.SubtractionCarrying)
				{
					var op1 = Operand1.ToString().Reverse().Select(c => int.Parse(c.ToString())).ToArray();
					var op2 = Operand2.ToString().Reverse().Select(c => int.Parse(c.ToString())).ToArray();

					// Where a top digit is smaller than the digit below it, the top digit is
					// replaced by a random digit at least that large, so no borrow is needed. For
					// example, 52 - 37 could become 58 - 37 = 21.
					for (int i = 0; i < op1.Length && i < op2.Length; i++)
					{
						if (op1[i] < op2[i])
						{
							op1[i] = Randomize(op2[i], 9);
						}
					}
					Operand1 = int.Parse(String.Join("", op1.Reverse()));
					Operand2 = int.Parse(String.Join("", op2.Reverse()));
				}
				// Equal operands would give a zero result, which GenerateRandom retries, so
				// Operand2 is lowered instead. Without carrying, it is lowered by at most its ones
				// digit, so the ones column still needs no borrow: 44 - 44 could become 44 - 41.
				if (Operand1 == Operand2 && Operand2 > 1)
				{
					Operand2 -= Randomize(1, GetSomeParent<SztProject>().MathOptions.SubtractionCarrying ? Operand2 : Operand2 % 10);
				}
				Result = Operand1 - Operand2;
			}
		}

		private void GenerateRandomMultiplication()
		{
			Operation = SztMathOperation.Multiplication;
			int maxValue = GetSomeParent<SztProject>().MathOptions.MultiplicationMaxValue;
			var multipliers = GetSomeParent<SztProject>().MathOptions.MultiplicationSeries;
			if (!multipliers.Any() || maxValue <= 0)
			{
				return;
			}
			// Both factors are drawn up to the largest series entry.
			int biggestMultiplier = multipliers.Max();
			Operand1 = Operand2 = 0;
			int iterations = 0;
			// The loop makes up to three draws trying to avoid a trivial factor of 1.
			do
			{
				iterations++;
				Operand1 = Randomize(1, biggestMultiplier);
				Operand2 = Randomize(1, biggestMultiplier);
			} while (iterations < 3 && (Operand1 == 1 || Operand2 == 1));
			// The loop shrinks the factors until the product fits the maximum. It decrements a
			// random factor while that factor is above 1 and some series entry is still no larger
			// than the reduced value or the other factor; otherwise it decrements the other
			// factor. For example, with series 1 to 9 and a maximum of 20, 7 x 6 = 42 could step
			// down to 4 x 5 = 20.
			while (Operand1 * Operand2 > maxValue)
			{
				switch (Randomize(1, 2))
				{
					case 1:
						if (Operand1 > 1 && multipliers.Any(i => Operand1 - 1 >= i || Operand2 >= i))
						{
							Operand1--;
						}
						else
						{
							Operand2--;
						}
						break;
					case 2:
						if (Operand2 > 1 && multipliers.Any(i => Operand2 - 1 >= i || Operand1 >= i))
						{
							Operand2--;
						}
						else
						{
							Operand1--;
						}
						break;
				}
			}
			// If neither factor is in the series, one factor chosen at random is replaced by the
			// series' first entry. This is the smallest entry once the string setter has sorted
			// the list.
			if (!(multipliers.Contains(Operand1) || multipliers.Contains(Operand2)))
			{
				switch (Randomize(1, 2))
				{
					case 1:
						Operand1 = multipliers.FirstOrDefault();
						break;
					case 2:
						Operand2 = multipliers.FirstOrDefault();
						break;
				}
			}
			Result = Operand1 * Operand2;
		}

		private void GenerateRandomDivision()
		{
			Operation = SztMathOperation.Division;
			int maxValue = GetSomeParent<SztProject>().MathOptions.DivisionMaxValue;
			var divisors = GetSomeParent<SztProject>().MathOptions.DivisionSeries;
			if (!divisors.Any() || maxValue <= 0)
			{
				// Even with no usable settings, the divisor is set to 1 so the expression never
				// shows division by zero.
				Operand2 = 1;
				return;
			}
			int biggestDivisor = divisors.Max();
			// The bound is raised to at least 9, so a series of small divisors still yields
			// quotients up to 9.
			if (biggestDivisor < 9)
			{
				biggestDivisor = 9;
			}
			Operand1 = Operand2 = 0;
			int iterations = 0;
			do
			{
				iterations++;
				Operand1 = Randomize(1, biggestDivisor);
				Operand2 = Randomize(1, biggestDivisor);
			} while (iterations < 3 && (Operand1 == 1 || Operand2 == 1));
			while (Operand1 * Operand2 > maxValue)
			{
				switch (Randomize(1, 2))
				{
					case 1:
						if (Operand1 > 1 && divisors.Any(i => Operand1 - 1 >= i || Operand2 >= i))
						{
							Operand1--;
						}
						else
						{
							Operand2--;
						}
						break;
					case 2:
						if (Operand2 > 1 && divisors.Any(i => Operand2 - 1 >= i || Operand1 >= i))
						{
							Operand2--;
						}
						else
						{
							Operand1--;
						}
						break;
				}
			}
			if (!(divisors.Contains(Operand1) || divisors.Contains(Operand2)))
			{
				switch (Randomize(1, 2))
				{
					case 1:
						Operand1 = divisors.FirstOrDefault();
						break;
					case 2:
						Operand2 = divisors.FirstOrDefault();
						break;
				}
			}
			// This guards against a zero or negative series entry becoming the divisor, which
			// would make the division below throw.
			if (Operand2 <= 0)
			{
				Operand2 = 1;
			}
			// The problem is built backwards from two factors, with Operand1 becoming their
			// product, so the division is always exact: factors 6 and 4 give 24 / 4 = 6.
			Operand1 *= Operand2;
			Result = Operand1 / Operand2;
		}
	}
}
