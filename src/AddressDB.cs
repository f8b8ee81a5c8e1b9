using System;
using System.Data;

namespace ElveRo.PG5.SymbolDB
{
	/// <summary>
	/// Address range definition of a device: per type (Registers, Flags, Timers, Counters) a
	/// system row (Root 0) whose First..Last is the window for the priority rows (Root n &gt; 0),
	/// each a block of BlockSize addresses for the symbols that its Filter selects.
	/// </summary>
	[Serializable]
	public class AddressDB : DataSet
	{
		private DataTable m_Address;

		public AddressDB()
		{
			this.DataSetName = "AddressDB";
			m_Address = this.Tables.Add("Address");
			DataColumn id = m_Address.Columns.Add("ID", typeof(int));
			id.AutoIncrement = true;
			id.AutoIncrementSeed = 1;
			m_Address.Columns.Add("Type", typeof(string));
			m_Address.Columns.Add("Root", typeof(int)).DefaultValue = 0;
			m_Address.Columns.Add("Filter", typeof(string));
			m_Address.Columns.Add("InvertFilter", typeof(string));
			foreach (string sColumn in new string[] { "First", "Last", "BlockSize", "Used", "Dynamic", "Illegal", "FirstUsed", "LastUsed", "Free" })
			{
				m_Address.Columns.Add(sColumn, typeof(int));
			}
			m_Address.Columns["BlockSize"].DefaultValue = 0;
			m_Address.Columns.Add("Clear", typeof(bool)).DefaultValue = false;
			m_Address.Columns.Add("Assign", typeof(bool)).DefaultValue = false;
		}

		public DataTable Address
		{
			get { return m_Address; }
		}

		/// <summary>
		/// Places the priority blocks of a type one after another, in the order of their Root,
		/// from the First of the type's system row on; a block that does not fit ends at its Last.
		/// </summary>
		public void CalculateRanges(string sType)
		{
			DataRow[] system = m_Address.Select(string.Format("Type = '{0}' AND Root = 0", sType));
			if (system.Length == 0 || system[0]["First"] == DBNull.Value || system[0]["Last"] == DBNull.Value)
				return;
			int iNext = (int)system[0]["First"];
			int iLast = (int)system[0]["Last"];
			foreach (DataRow dr in m_Address.Select(string.Format("Type = '{0}' AND Root > 0 AND BlockSize > 0", sType), "Root ASC"))
			{
				dr["First"] = iNext;
				dr["Last"] = Math.Min(iNext + (int)dr["BlockSize"] - 1, iLast);
				iNext += (int)dr["BlockSize"];
			}
		}
	}

	/// <summary>
	/// Statistics of a device's symbols: per type and range its addresses, use and free room.
	/// </summary>
	public class Statistic : DataSet
	{
		private DataTable m_TableStatistic;

		public Statistic()
		{
			this.DataSetName = "Statistic";
			m_TableStatistic = this.Tables.Add("TableStatistic");
			foreach (string sColumn in new string[] { "Name", "First", "Last", "Used", "Description", "Group", "Free" })
			{
				m_TableStatistic.Columns.Add(sColumn, typeof(string));
			}
		}

		public DataTable TableStatistic
		{
			get { return m_TableStatistic; }
		}
	}
}
