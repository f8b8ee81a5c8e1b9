// Stand-in for the evaluator library's Evaluator (outside code that can't be had): computes a
// small integer expression such as "5+10"; the arithmetic is done by DataTable.Compute.
using System;
using System.Data;

namespace ElveRo.PG5.SymbolDB
{
	/// <summary>
	/// Evaluates small numeric expressions
	/// </summary>
	public static class Evaluator
	{
		/// <summary>
		/// Evaluate an integer expression such as "5+10"
		/// </summary>
		/// <param name="code">expression</param>
		/// <returns>value of the expression</returns>
		public static int EvaluateToInteger(string code)
		{
			using (DataTable dt = new DataTable())
			{
				return Convert.ToInt32(dt.Compute(code, null));
			}
		}
	}
}
