using System;
using System.Collections;
using System.Data;
using System.Runtime.Serialization;

namespace ElveRo.PG5.SymbolDB {
    /// <summary>
    /// Typed part of the Symbols data set: its tables, keys, defaults and relations.
    /// </summary>
    public partial class Symbols {

        public Symbols() {
            this.BeginInit();
            this.InitClass();
            this.EndInit();
        }

        /// <summary>
        /// Deserialization: the typed tables are created first, then the serialized rows are read
        /// into them.
        /// </summary>
        protected Symbols(SerializationInfo info, StreamingContext context) : base(info, context, false) {
            this.InitClass();
            this.GetSerializationData(info, context);
        }

        public SymbolTableDataTable SymbolTable { get { return this.tableSymbolTable; } }
        public GroupTableDataTable GroupTable { get { return this.tableGroupTable; } }
        public TypeTableDataTable TypeTable { get { return this.tableTypeTable; } }
        public TagTableDataTable TagTable { get { return this.tableTagTable; } }
        public TagListTableDataTable TagListTable { get { return this.tableTagListTable; } }
        public XRefTableDataTable XRefTable { get { return this.tableXRefTable; } }
        public ParameterTableDataTable ParameterTable { get { return this.tableParameterTable; } }
        public TemplateElementTableDataTable TemplateElementTable { get { return this.tableTemplateElementTable; } }
        public DBElementTableDataTable DBElementTable { get { return this.tableDBElementTable; } }
        public UndoSymTableDataTable UndoSymTable { get { return this.tableUndoSymTable; } }
        public RedoSymTableDataTable RedoSymTable { get { return this.tableRedoSymTable; } }
        public SymbolErrorTableDataTable SymbolErrorTable { get { return this.tableSymbolErrorTable; } }
        public BlockTableDataTable BlockTable { get { return this.tableBlockTable; } }
        public OverrideInfoTableDataTable OverrideInfoTable { get { return this.tableOverrideInfoTable; } }

        private void InitClass() {
            this.DataSetName = "Symbols";
            this.Namespace = "http://tempuri.org/Symbols.xsd";
            this.Tables.Add(this.tableSymbolTable = new SymbolTableDataTable());
            this.Tables.Add(this.tableGroupTable = new GroupTableDataTable());
            this.Tables.Add(this.tableTypeTable = new TypeTableDataTable());
            this.Tables.Add(this.tableTagTable = new TagTableDataTable());
            this.Tables.Add(this.tableTagListTable = new TagListTableDataTable());
            this.Tables.Add(this.tableXRefTable = new XRefTableDataTable());
            this.Tables.Add(this.tableParameterTable = new ParameterTableDataTable());
            this.Tables.Add(this.tableTemplateElementTable = new TemplateElementTableDataTable());
            this.Tables.Add(this.tableDBElementTable = new DBElementTableDataTable());
            this.Tables.Add(this.tableUndoSymTable = new UndoSymTableDataTable());
            this.Tables.Add(this.tableRedoSymTable = new RedoSymTableDataTable());
            this.Tables.Add(this.tableSymbolErrorTable = new SymbolErrorTableDataTable());
            this.Tables.Add(this.tableBlockTable = new BlockTableDataTable());
            this.Tables.Add(this.tableOverrideInfoTable = new OverrideInfoTableDataTable());
            this.relationOwnerGroup = AddRelation("OwnerGroup", GroupTable, "ID", SymbolTable, "GroupID");
            this.relationSymbolTable_DBElementTable = AddRelation("SymbolTable_DBElementTable", SymbolTable, "ID", DBElementTable, "SymbolID");
            this.relationTypeTable_TemplateElementTable = AddRelation("TypeTable_TemplateElementTable", TypeTable, "ID", TemplateElementTable, "TemplateID");
            this.relationSymbolTable_BlockTable = AddRelation("SymbolTable_BlockTable", SymbolTable, "ID", BlockTable, "BlockID");
        }

        private DataRelation AddRelation(string name, DataTable parent, string parentColumn, DataTable child, string childColumn) {
            DataRelation relation = new DataRelation(name, parent.Columns[parentColumn], child.Columns[childColumn], false);
            this.Relations.Add(relation);
            return relation;
        }

        /// <summary>
        /// Adds columns given as name, type and default (null: no default); an ID column first
        /// in the list is the auto-increment key, a primary key when p_bKey is set.
        /// </summary>
        private static void AddColumns(DataTable table, bool p_bKey, params object[] columns) {
            for (int i = 0; i < columns.Length; i += 3) {
                DataColumn column = table.Columns.Add((string)columns[i], (Type)columns[i + 1]);
                if (columns[i + 2] != null) {
                    column.DefaultValue = columns[i + 2];
                }
            }
            if (columns.Length > 0 && (string)columns[0] == "ID") {
                table.Columns[0].AutoIncrement = true;
                table.Columns[0].AutoIncrementSeed = 1;
                table.Columns[0].AutoIncrementStep = 1;
                if (p_bKey) {
                    table.Columns[0].AllowDBNull = false;
                    table.PrimaryKey = new DataColumn[] { table.Columns[0] };
                }
            }
        }

        public class SymbolTableDataTable : DataTable, IEnumerable {
            public SymbolTableDataTable() {
                this.TableName = "SymbolTable";
                AddColumns(this, true,
                    "ID", typeof(int), null, "Name", typeof(string), "", "FullName", typeof(string), "",
                    "OriginalName", typeof(string), null, "PreviousName", typeof(string), null,
                    "Type", typeof(string), "", "Expression", typeof(string), "", "Size", typeof(string), null,
                    "ScopeID", typeof(int), 3, "Comment", typeof(string), null, "Tags", typeof(string), null,
                    "GroupID", typeof(int), -1, "BlockID", typeof(int), -1, "ReadOnly", typeof(int), 0,
                    "Deleted", typeof(int), 0, "Hidden", typeof(int), 0, "IsBlock", typeof(int), 0,
                    "Address", typeof(int), null, "LastAddress", typeof(int), null,
                    "FormattedValue", typeof(string), null, "Source", typeof(string), "",
                    "SortIndex", typeof(int), null, "SortID", typeof(int), null, "SortValue", typeof(string), null,
                    "UseLocalDecl", typeof(int), null, "NewSym", typeof(short), (short)1,
                    "UID", typeof(string), null, "InitValue", typeof(string), null);
                this.Columns["ID"].ReadOnly = true;
            }

            public SymbolTableRow FindByID(int ID) {
                return (SymbolTableRow)this.Rows.Find(ID);
            }

            public IEnumerator GetEnumerator() {
                return this.Rows.GetEnumerator();
            }

            protected override DataTable CreateInstance() {
                return new SymbolTableDataTable();
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new SymbolTableRow(builder);
            }

            protected override Type GetRowType() {
                return typeof(SymbolTableRow);
            }
        }

        public class SymbolTableRow : DataRow {
            internal SymbolTableRow(DataRowBuilder rb) : base(rb) {
            }
        }

        public class GroupTableDataTable : DataTable, IEnumerable {
            public GroupTableDataTable() {
                this.TableName = "GroupTable";
                AddColumns(this, true,
                    "ID", typeof(int), null, "Name", typeof(string), null, "FullName", typeof(string), "",
                    "GroupID", typeof(int), -1, "BlockID", typeof(int), null, "Source", typeof(string), null,
                    "Description", typeof(string), null, "ReadOnly", typeof(bool), false,
                    "Deleted", typeof(int), 0, "Hidden", typeof(bool), false);
            }

            public GroupTableRow FindByID(int ID) {
                return (GroupTableRow)this.Rows.Find(ID);
            }

            public IEnumerator GetEnumerator() {
                return this.Rows.GetEnumerator();
            }

            protected override DataTable CreateInstance() {
                return new GroupTableDataTable();
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) {
                return new GroupTableRow(builder);
            }

            protected override Type GetRowType() {
                return typeof(GroupTableRow);
            }
        }

        public class GroupTableRow : DataRow {
            internal GroupTableRow(DataRowBuilder rb) : base(rb) {
            }
        }

        public class TypeTableDataTable : DataTable {
            public TypeTableDataTable() {
                this.TableName = "TypeTable";
                AddColumns(this, false,
                    "ID", typeof(int), null, "Name", typeof(string), null, "Description", typeof(string), null,
                    "TypeString", typeof(string), null, "UserType", typeof(bool), false,
                    "BlockType", typeof(bool), false, "MinValue", typeof(int), null, "MaxValue", typeof(int), null);
            }
        }

        public class TagTableDataTable : DataTable {
            public TagTableDataTable() {
                this.TableName = "TagTable";
                AddColumns(this, false,
                    "ID", typeof(int), null, "Name", typeof(string), null, "Description", typeof(string), null,
                    "ReadOnly", typeof(bool), false);
            }
        }

        public class TagListTableDataTable : DataTable {
            public TagListTableDataTable() {
                this.TableName = "TagListTable";
                AddColumns(this, true, "ID", typeof(int), null, "SymbolID", typeof(int), null, "TagID", typeof(int), null);
            }
        }

        public class XRefTableDataTable : DataTable {
            public XRefTableDataTable() {
                this.TableName = "XRefTable";
                AddColumns(this, false,
                    "ID", typeof(int), null, "SymbolID", typeof(int), null, "BlockID", typeof(int), null,
                    "Position", typeof(int), null, "Source", typeof(string), null, "Direction", typeof(int), null,
                    "Usage", typeof(int), null);
            }
        }

        public class ParameterTableDataTable : DataTable {
            public ParameterTableDataTable() {
                this.TableName = "ParameterTable";
                AddColumns(this, false,
                    "ID", typeof(int), null, "BlockID", typeof(int), null, "Name", typeof(string), null,
                    "Index", typeof(int), null, "FormatID", typeof(int), null, "InitValue", typeof(string), null,
                    "DirectionID", typeof(int), null, "ReferenceID", typeof(int), null, "Comment", typeof(string), null);
            }
        }

        public class TemplateElementTableDataTable : DataTable {
            public TemplateElementTableDataTable() {
                this.TableName = "TemplateElementTable";
                AddColumns(this, false,
                    "ID", typeof(int), null, "TemplateID", typeof(int), null, "Name", typeof(string), null,
                    "Index", typeof(int), null, "FormatID", typeof(int), null, "InitValue", typeof(string), null,
                    "DirectionID", typeof(int), null, "Comment", typeof(string), null);
            }
        }

        public class DBElementTableDataTable : DataTable {
            public DBElementTableDataTable() {
                this.TableName = "DBElementTable";
                AddColumns(this, false,
                    "ID", typeof(int), null, "SymbolID", typeof(int), null, "Name", typeof(string), null,
                    "Index", typeof(int), null, "Format", typeof(string), null, "InitValue", typeof(string), null,
                    "Comment", typeof(string), null);
            }
        }

        /// <summary>
        /// Undo and redo entries share one column set and order; IDs are set by the code and may
        /// repeat.
        /// </summary>
        private static void AddUndoColumns(DataTable table) {
            AddColumns(table, false,
                "ID", typeof(int), null, "timestamp", typeof(string), null, "ClientID", typeof(int), null,
                "ColName", typeof(string), null, "OldValue", typeof(string), null, "NewValue", typeof(string), null,
                "Action", typeof(string), null, "User", typeof(bool), null, "SourceTable", typeof(string), null,
                "SessionID", typeof(int), null);
            table.Columns[0].AutoIncrement = false;
        }

        public class UndoSymTableDataTable : DataTable {
            public UndoSymTableDataTable() {
                this.TableName = "UndoSymTable";
                AddUndoColumns(this);
            }
        }

        public class RedoSymTableDataTable : DataTable {
            public RedoSymTableDataTable() {
                this.TableName = "RedoSymTable";
                AddUndoColumns(this);
            }
        }

        public class SymbolErrorTableDataTable : DataTable {
            public SymbolErrorTableDataTable() {
                this.TableName = "SymbolErrorTable";
                AddColumns(this, false,
                    "ID", typeof(int), null, "SymbolID", typeof(int), null, "ColName", typeof(string), null,
                    "ErrorMessage", typeof(string), null, "ErrorID", typeof(int), null, "Internal", typeof(bool), null);
            }
        }

        public class BlockTableDataTable : DataTable {
            public BlockTableDataTable() {
                this.TableName = "BlockTable";
                AddColumns(this, false, "BlockID", typeof(int), null, "FullName", typeof(string), null);
            }
        }

        public class OverrideInfoTableDataTable : DataTable {
            public OverrideInfoTableDataTable() {
                this.TableName = "OverrideInfoTable";
            }
        }
    }
}
