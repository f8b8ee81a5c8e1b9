using System.Diagnostics;

namespace ElveRo.PG5.Diagnostics
{
	/// <summary>
	/// Trace listener that writes to the debugger's trace window.
	/// </summary>
	public class SExTraceWinListener : TraceListener
	{
		public override void Write(string message)
		{
			Debugger.Log(0, "SRMEditor", message);
		}

		public override void WriteLine(string message)
		{
			Write(message + "\n");
		}
	}
}
