/*
 * Defines string constants naming kinds of database objects, each set to text that matches its own
 * identifier, so other code can compare or pass these type names without retyping literals.
 */
using System;
using System.Data;

namespace Sybase.VSIntegration4.ASE{
	/// <summary>
	/// As a static class with only const fields, it is never instantiated, and each value is a
	/// compile-time constant, so it can serve as a switch case label or an attribute argument.
	/// </summary>
	internal static class AseDataObjectTypes{
		/// <summary>
		/// Ordinary string equality is case-sensitive, so a name that differs only in letter case
		/// will not match any of these values.
		/// </summary>
		public const string Catalog = "Catalog";
		public const string CheckConstraint = "CheckConstraint";
		public const string Column = "Column";
		public const string DataType = "DataType";
		public const string Default = "Default";
		public const string ForeignKey = "ForeignKey";
		public const string Index = "Index";
		public const string InsteadOfTrigger = "InsteadOfTrigger";
		public const string PrimaryKey = "PrimaryKey";
		public const string ProxyTable = "ProxyTable";
		public const string Root = "";
		public const string Rule = "Rule";
		public const string Schema = "Schema";
		public const string StoredProcedure = "StoredProcedure";
		public const string StoredProcedureColumn = "StoredProcedureColumn";
		public const string StoredProcedureParameter = "StoredProcedureParameter";
		public const string Table = "Table";
		public const string TableForeignKey = "TableForeignKey";
		public const string TableForeignKeyColumn = "TableForeignKeyColumn";
		public const string TableUniqueKey = "TableUniqueKey";
		public const string TableUniqueKeyColumn = "TableUniqueKeyColumn";
		public const string Trigger = "Trigger";
		public const string UserDefinedFunction = "UserDefinedFunction";
		public const string UserDefinedFunctionParameter = "UserDefinedFunctionParameter";
		public const string UserDefinedType = "UserDefinedType";
		public const string UniqueConstraint = "UniqueConstraint";
		public const string User = "User";
		public const string View = "View";
		public const string ViewColumn = "ViewColumn";
		public const string WebServicesAsTable = "WebServicesAsTable";
	}
}
