namespace ElveRo.PG5.Build
{
	/// <summary>
	/// Data types of the assembler; negative values are not valid types. The storage classes
	/// flag, register and DB (S_*) are the values of the types F, R and DB.
	/// </summary>
	public enum DataType
	{
		NOT_VALID = -1, Unknown = NOT_VALID,
		VOLATILE_FLOAT, RAM_FLOAT, INPUT, OUTPUT, TIMER, COUNTER, TEXT, CONST, K_CONST,
		COB, PB, FB, ST, SB, XOB, TRIGGER, DB, DB_SPLIT,
		Flag, PerryPb, Float,
		I, MW, C, BIT, MF, REAL, MD,
		S_FLAG = VOLATILE_FLOAT, S_REGISTER = RAM_FLOAT, S_SDB = DB,
		S_XFLAG = MD + 1, S_DB, S_TDB, S_BOOL, S_BYTE, S_SREGISTER, S_UDINT, S_UINT, S_USINT, S_LREAL, S_REAL, S_INT, S_SINT, S_DINT
	}

	/// <summary>
	/// Callback that gives the text of a message: the pattern of iError formatted with sParam.
	/// </summary>
	public delegate string CallbackGetString(int iError, string sParam);
}
