using System;
using System.Data;

namespace ElveRo.PG5.SymbolDB
{
	/// <summary>
	/// A symbol database that answers the messages of the project manager's message server.
	/// </summary>
	public interface IMessageHandler
	{
		/// <summary> Handles a message; the answer goes back to the sender. </summary>
		object SendMessageHandler(string p_sMessage);

		/// <summary> Takes in a whole database announced under p_sFile. </summary>
		void UpdateMessageHandler(string p_sFile, object p_obj);
	}

	public delegate void ModifiedDelegate(bool newState, bool oldState);
	public delegate void SymbolChangedDelegate(int symbolID, string info);
	public delegate void ShowErrorMsgDelegate(string errorIDs, string message);
	public delegate void DeleteErrorMsgDelegate(string errorID, string message);
	public delegate void ShowStatusMsgDelegate(string kind, string text);
	public delegate void SelectSymbolDelegate(int symbolID, int column);
	public delegate void SymbolSelectedDelegate(int symbolID, int column);
	public delegate void GridStateChangedDelegate(string layout);
	public delegate void ModuleNameChangedDelegate();
	public delegate void UpdateRequiredDelegate(bool state);
	public delegate void StoreCurrentState(bool state);
	public delegate void DisplayUndoRow(DataRow row, string column, int sessionID);

	/// <summary>
	/// Error IDs of the symbol checks; the message text is "@" + the number.
	/// </summary>
	public enum SymbolErrors
	{
		Ok = 0,
		SymbolNameTooLong = 6000,
		SymbolNameRange = 6001,
		SymbolNameDuplicate = 6002,
		InternalSymbolWithWrongScope = 6003,
		/// <summary> An invalid name gives this ID plus the assembler's error number. </summary>
		SymbolNameRequired = 6004,
		GroupTooLong = 6010,
		GroupNameRequired = 6011,
		GroupNameInvalid = 6012,
		GroupDuplicate = 6013,
		DeletedSymbolHasReference = 6014,
		CommentTooLong = 6015,
		ForcedExternalScope = 6016,
		ForcedExternalScopeImport = 6017,
		DefineMustHaveName = 6018,
		BlockScopeInvalid = 6019,
		BlockTypeRequired = 6020,
		TypeError = 6021,
		SymbolExpressionError = 6023,
		SymbolLocationError = 6024,
		SymbolLocationDuplicate = 6025,
		InvalidTag = 6026,
		SymbolNameRequiredForExternal = 6027
	}

	/// <summary>
	/// Error IDs of the address range checks; CheckRange to DynamicRange bound the range errors.
	/// </summary>
	public enum EditorErrors
	{
		AlreadyExecuted = 6320,
		SymbolWithoutExpression = 6321,
		FirstAddressGeSecondAddress = 6322,
		CheckRange = 6330,
		DefinedButFullRange = 6331,
		InRangeButNotFiltered = 6332,
		NoDynamicRange = 6333,
		DynamicRange = 6334,
		BuildRequired = 6340
	}

	/// <summary>
	/// Scope of a symbol as stored in the ScopeID column.
	/// </summary>
	public enum ScopeID
	{
		Global = 1,
		Symbol = 2,
		Module = 3
	}
}
