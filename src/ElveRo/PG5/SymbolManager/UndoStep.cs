namespace ElveRo.PG5.SymbolManager
{
	/// <summary>
	/// Kind of a multi-row change that is undone as one step.
	/// </summary>
	public enum UndoStep
	{
		Replace
	}
}
