/*
 * Enumerations for the model: math operations as combinable bit flags, a gender, and a solve
 * state.
 */
#region Using Directives

using System;

#endregion

namespace AlveFen.Product.Schulzeit.Model
{
	[Flags]
	public enum SztMathOperation
	{
		Summation = 1,
		Subtraction = 2,
		Multiplication = 4,
		Division = 8
	}

	public enum SztGender
	{
		Male = 0,
		Famale = 1
	}

	public enum SztSolveState
	{
		None = 0,
		Pending = 1,
		Successful = 2,
		Failed = 3
	}
}
