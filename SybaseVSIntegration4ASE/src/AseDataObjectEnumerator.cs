/*
 * Answers the data designer's requests to list ASE database objects, choosing the query by a
 * case-insensitive object type name. Restrictions are positional: catalog, schema, object name,
 * then a sub-object name. For most types a SQL template over the system tables is filled in by
 * FormatSQL or FormatSQL2, and the caller gets a reader over the executed command. Foreign keys,
 * indexes, keys and stored-procedure result columns need several queries, so those paths build an
 * in-memory DataTable instead. The provider connection stays locked for the whole request, and
 * FormatSQL2 may wrap a query in USE statements that switch to another catalog and back to the
 * cached InitialCatalog.
 */
namespace Sybase.VSIntegration4.ASE
{
	using Microsoft.VisualStudio.Data;
	using Microsoft.VisualStudio.Data.AdoDotNet;
	using System;
	using System.Collections;
	using System.Data;
	using System.Data.Common;
	using System.Data.SqlTypes;
	using System.Globalization;

	/// <summary>
	/// Holds no per-request state apart from the cached initial catalog, so each call works only
	/// from its arguments and the shared Connection.
	/// </summary>
	internal class AseDataObjectEnumerator : DataObjectEnumerator
	{
		/// <summary>
		/// A null typeName throws ArgumentNullException and an unrecognised one throws
		/// NotSupportedException. The early returns inside the try still pass through the finally
		/// that unlocks the connection. Templates that use {1}, {2} or {3} need at least that many
		/// plus one restrictions, or string.Format throws.
		/// </summary>
		public override DataReader EnumerateObjects (string typeName, object [] items, object [] restrictions, string sort, object [] parameters)
		{
			if (typeName == null) {
				throw new ArgumentNullException ("typeName");
			}
			// Locking here is paired with the UnlockProviderObject in the finally below, so the
			// provider object is released on every exit, including exceptions thrown while
			// building or running SQL.
			DbConnection conn = Connection.GetLockedProviderObject () as DbConnection;
			DbCommand cmd;
			DataReader result;
			try {
				if (Connection.State != DataConnectionState.Open) {
					Connection.Open ();
				}

				cmd = conn.CreateCommand ();
				// An empty type name asks for the root node. Its restrictions are replaced by a
				// one-element array holding the default catalog, so FormatSQL fills the root
				// template's {0} with that name and skips the schema handling, which needs two
				// elements.
				if (typeName.Equals ("", StringComparison.InvariantCultureIgnoreCase)) {
					restrictions = new string [] {InitialCatalog};
					cmd.CommandText = FormatSQL (restrictions, rootEnumerationSql);
				} else if (typeName.Equals ("Catalog", StringComparison.InvariantCultureIgnoreCase)) {
					// The catalog list has no placeholders, so any restrictions passed in are
					// ignored.
					cmd.CommandText = catalogEnumerationSql;
				} else if (typeName.Equals ("Schema", StringComparison.InvariantCultureIgnoreCase)) {
					cmd.CommandText = FormatSQL (restrictions, schemaEnumerationSql);
				} else if (typeName.Equals ("Default", StringComparison.InvariantCultureIgnoreCase)) {
					cmd.CommandText = FormatSQL2 (restrictions, defaultEnumerationSql);
				} else if (typeName.Equals ("ProxyTable", StringComparison.InvariantCultureIgnoreCase)) {
					cmd.CommandText = FormatSQL2 (restrictions, proxyTableEnumerationSql);
				} else if (typeName.Equals ("Rule", StringComparison.InvariantCultureIgnoreCase)) {
					cmd.CommandText = FormatSQL2 (restrictions, ruleEnumerationSql);
				} else if (typeName.Equals ("StoredProcedure", StringComparison.InvariantCultureIgnoreCase)) {
					cmd.CommandText = FormatSQL2 (restrictions, spEnumerationSql);
				} else if (typeName.Equals ("StoredProcedureParameter", StringComparison.InvariantCultureIgnoreCase)) {
					cmd.CommandText = FormatSQL2 (restrictions, spParaEnumerationSql);
				} else if (typeName.Equals ("StoredProcedureColumn", StringComparison.InvariantCultureIgnoreCase)) {
					// Result columns of a procedure need catalog, schema and procedure name as
					// strings. Anything shorter or of another type is refused before any query
					// runs.
					if (restrictions.Length < 3 || !(restrictions [0] is string) || !(restrictions [1] is string) || !(restrictions [2] is string)) {
						throw new NotSupportedException ();
					}
					// dummyCmd is turned into a call of the procedure itself with one parameter
					// per declared parameter, so that a schema-only execution can report the
					// result set's columns.
					DbCommand dummyCmd = conn.CreateCommand ();
					DbCommand getOutputParasCmd = conn.CreateCommand ();
					DataReader reader = null;
					try {
						// Each parameter row supplies name, length, system type and status2. An
						// IsOutput text of exactly "0" gives an input parameter and any other
						// value an output one. String-typed parameters get an empty value, so the
						// call carries a value for them.
						getOutputParasCmd.CommandText = FormatSQL2 (restrictions, spParaEnumerationSql);
						reader = new AdoDotNetDataReader (getOutputParasCmd.ExecuteReader ());
						while (reader.Read ()) {
							string columnName = reader.GetItem ("Name").ToString ();
							string columnOrdinal = reader.GetItem ("Ordinal").ToString ();
							string columnTypeStr = reader.GetItem ("SystemType").ToString ();
							string columnSize = reader.GetItem ("Length").ToString ();
							string columnIsOutput = reader.GetItem ("IsOutput").ToString ();
							DbParameter dummyParameter = dummyCmd.CreateParameter ();
							dummyParameter.ParameterName = columnName;
							dummyParameter.Size = Convert.ToInt32 (columnSize);
							dummyParameter.Direction = columnIsOutput.Equals ("0") ? ParameterDirection.Input : ParameterDirection.Output;
							dummyParameter.DbType = DataTypeMapUtil.GetDbTypeFromNativeType (columnTypeStr);
							if (dummyParameter.DbType == DbType.String) {
								dummyParameter.Value = "";
							}
							dummyCmd.Parameters.Add (dummyParameter);
						}
					} catch (Exception) {
						// Any failure while collecting parameters drops all of them, so the schema
						// probe below runs with no parameters rather than a partial list.
						dummyCmd.Parameters.Clear ();
					} finally {
						if (reader != null) {
							reader.Close ();
						}
					}
					
					// The name is built as catalog.schema.procedure with every "]" doubled in each
					// part, e.g. "db", "dbo", "p]x" gives "db.dbo.p]]x".
					dummyCmd.CommandType = CommandType.StoredProcedure;
					dummyCmd.CommandText = string.Format (CultureInfo.CurrentCulture, "{0}.{1}.{2}"
					                                      , (restrictions [0] as string).Replace ("]", "]]")
					                                      , (restrictions [1] as string).Replace ("]", "]]")
					                                      , (restrictions [2] as string).Replace ("]", "]]"));
					DataTable schemaTable = null;
					DbDataReader dataReader = null;
					try {
						// SchemaOnly asks the provider for column metadata only. If ASE rejects
						// the call, the exception is swallowed, schemaTable stays null and the
						// caller receives an empty table with the columns declared below.
						dataReader = dummyCmd.ExecuteReader (CommandBehavior.SchemaOnly);
						schemaTable = dataReader.GetSchemaTable ();
					} catch (Sybase.Data.AseClient.AseException) {
					}finally {
						if (dataReader != null) {
							dataReader.Close ();
						}
					}
					
					// The output columns are a fixed shape. Each row copies the three restrictions
					// and renames the schema-table fields, for example ColumnName to Name,
					// DataType to FrameworkType and AllowDBNull to Nullable.
					DataTable table = new DataTable ();
					table.Locale = CultureInfo.CurrentCulture;
					table.Columns.Add ("Catalog", typeof(string));
					table.Columns.Add ("Schema", typeof(string));
					table.Columns.Add ("StoredProcedure", typeof(string));
					table.Columns.Add ("Name", typeof(string));
					table.Columns.Add ("Ordinal", typeof(int));
					table.Columns.Add ("ProviderType", typeof(int));
					table.Columns.Add ("NativeDataType", typeof(string));
					table.Columns.Add ("FrameworkType", typeof(Type));
					table.Columns.Add ("Length", typeof(int));
					table.Columns.Add ("Precision", typeof(short));
					table.Columns.Add ("Scale", typeof(short));
					table.Columns.Add ("Nullable", typeof(bool));
					if (schemaTable != null) {
						foreach (DataRow colRow in schemaTable.Rows) {
							table.Rows.Add (new object[] {
								restrictions [0],
								restrictions [1],
								restrictions [2],
								colRow ["ColumnName"],
								colRow ["ColumnOrdinal"],
								colRow ["ProviderType"],
								colRow ["NativeDataType"],
								colRow ["DataType"],
								colRow ["ColumnSize"],
								colRow ["NumericPrecision"],
								colRow ["NumericScale"],
								colRow ["AllowDBNull"]
							});
						}
					}
					result = new AdoDotNetDataTableReader (table);
					return result;
				} else if (typeName.Equals ("Table", StringComparison.InvariantCultureIgnoreCase)) {
					cmd.CommandText = FormatSQL2 (restrictions, tableEnumerationSql);
				} else if (typeName.Equals ("Column", StringComparison.InvariantCultureIgnoreCase)) {
					cmd.CommandText = FormatSQL2 (restrictions, columnEnumerationSql);
				} else if (typeName.Equals ("CheckConstraint", StringComparison.InvariantCultureIgnoreCase)) {
					cmd.CommandText = FormatSQL2 (restrictions, ccEnumerationSql);
				} else if (typeName.Equals ("ForeignKey", StringComparison.InvariantCultureIgnoreCase)) {
					// These types cannot be produced by a single query, so a helper builds a
					// DataTable, and the shared command created above is left unused on these
					// paths.
					result = EnumerateForeignKey (conn, items, restrictions, sort, parameters);
					return result;
				} else if (typeName.Equals ("Index", StringComparison.InvariantCultureIgnoreCase)) {
					result = EnumerateIndexObject (conn, items, restrictions, sort, parameters, indexEnumerationSql);
					return result;
				} else if (typeName.Equals ("PrimaryKey", StringComparison.InvariantCultureIgnoreCase)) {
					result = EnumerateIndexObject (conn, items, restrictions, sort, parameters, pkEnumerationSql);
					return result;
				} else if (typeName.Equals ("Trigger", StringComparison.InvariantCultureIgnoreCase)) {
					cmd.CommandText = FormatSQL2 (restrictions, triggerEnumerationSql);
				} else if (typeName.Equals ("UniqueConstraint", StringComparison.InvariantCultureIgnoreCase)) {
					result = EnumerateIndexObject (conn, items, restrictions, sort, parameters, ucEnumerationSql);
					return result;
				} else if (typeName.Equals ("UserDefinedFunction", StringComparison.InvariantCultureIgnoreCase)) {
					cmd.CommandText = FormatSQL2 (restrictions, udfEnumerationSql);
				} else if (typeName.Equals ("UserDefinedFunctionParameter", StringComparison.InvariantCultureIgnoreCase)) {
					cmd.CommandText = FormatSQL2 (restrictions, udfParaEnumerationSql);
				} else if (typeName.Equals ("UserDefinedType", StringComparison.InvariantCultureIgnoreCase)) {
					cmd.CommandText = FormatSQL2 (restrictions, udtEnumerationSql);
				} else if (typeName.Equals ("View", StringComparison.InvariantCultureIgnoreCase)) {
					cmd.CommandText = FormatSQL2 (restrictions, viewEnumerationSql);
				} else if (typeName.Equals ("ViewColumn", StringComparison.InvariantCultureIgnoreCase)) {
					cmd.CommandText = FormatSQL2 (restrictions, vcEnumerationSql);
				} else if (typeName.Equals ("InsteadOfTrigger", StringComparison.InvariantCultureIgnoreCase)) {
					cmd.CommandText = FormatSQL2 (restrictions, iotEnumerationSql);
				} else if (typeName.Equals ("WebServicesAsTable", StringComparison.InvariantCultureIgnoreCase)) {
					cmd.CommandText = FormatSQL2 (restrictions, wsAsTableEnumerationSql);
				} else if (typeName.Equals ("DataType", StringComparison.InvariantCultureIgnoreCase)) {
					cmd.CommandText = dataTypeEnumerationSql;
				} else if (typeName.Equals ("TableUniqueKey", StringComparison.InvariantCultureIgnoreCase)) {
					result = EnumerateTableUniqueKey (conn, items, restrictions, sort, parameters);
					return result;
				} else if (typeName.Equals ("TableUniqueKeyColumn", StringComparison.InvariantCultureIgnoreCase)) {
					result = EnumerateTableUniqueKeyColumn (conn, items, restrictions, sort, parameters);
					return result;
				} else if (typeName.Equals ("TableForeignKey", StringComparison.InvariantCultureIgnoreCase)) {
					result = EnumerateTableForeignKey (conn, items, restrictions, sort, parameters);
					return result;
				} else if (typeName.Equals ("TableForeignKeyColumn", StringComparison.InvariantCultureIgnoreCase)) {
					result = EnumerateTableForeignKeyColumn (conn, items, restrictions, sort, parameters);
					return result;
				} else {
					throw new NotSupportedException ();
				}
				// Reached only by the branches that set cmd.CommandText; every other branch has
				// already returned or thrown.
				result = new AdoDotNetDataReader (cmd.ExecuteReader ());
			} finally {
				Connection.UnlockProviderObject ();
			}

			return result;
		}
		
		/// <summary>
		/// Substitutes the restrictions into a template. Null or empty restrictions return the
		/// template unchanged, with any placeholders still in it. Note that the schema step writes
		/// "%" back into the caller's array, which later FormatSQL2 calls on the same array then
		/// see.
		/// </summary>
		private string FormatSQL (object [] restrictions, string rawSql)
		{
			if (restrictions == null || restrictions.Length == 0) {
				return rawSql;
			}
			string catalog = restrictions [0] as string;
			// Every "{0}.dbo." prefix gets the bracket-quoted catalog, with braces doubled so the
			// later string.Format keeps them literal. For catalog "sales" the text
			// "{0}.dbo.sysusers" becomes "[sales].dbo.sysusers", while a quoted '{0}' still
			// receives the raw name from Format.
			if (!string.IsNullOrEmpty (catalog)) {
				rawSql = rawSql.Replace ("{0}.dbo.", QuoteIdentifier (catalog).Replace ("{", "{{").Replace ("}", "}}") + ".dbo.");
			}
			if (restrictions.Length > 1) {
				string schema = restrictions [1] == null ? null : (restrictions [1] as string).Trim ();
				// A null schema, or one written as "{...}", becomes "%", so templates that test
				// u.name like '{1}' match every owner. Trim is used only for this test; a schema
				// that is kept is stored untrimmed.
				if (schema == null || (schema.StartsWith ("{") && schema.EndsWith ("}"))) {
					restrictions [1] = "%";
				}
			}
			// String arguments have each single quote doubled so they stay inside the template's
			// quoted literals, e.g. o'neil becomes o''neil. Non-string restrictions are passed to
			// string.Format as they are.
			object [] args = new object [restrictions.Length];
			for (int i = 0; i < restrictions.Length; i++) {
				string value = restrictions [i] as string;
				args [i] = value == null ? restrictions [i] : value.Replace ("'", "''");
			}
			return string.Format (CultureInfo.CurrentCulture, rawSql, args);
		}

		/// <summary>
		/// Formats like FormatSQL, then targets another catalog when needed. object_id and
		/// unqualified names such as systypes resolve in the current database, which is why that
		/// database is switched. It needs a non-empty restrictions array, since element 0 is read
		/// directly.
		/// </summary>
		private string FormatSQL2 (object [] restrictions, string rawSql)
		{
			string sql = FormatSQL (restrictions, rawSql);

			// The wrap is skipped when the catalog is the default one, or when catalog or schema
			// is empty. Because FormatSQL has already turned a null schema into "%", a null schema
			// does not skip it. Example: catalog "sales" with default "main" yields "USE [sales]
			// \n<sql> \nUSE [main]", restoring the session's database afterwards.
			if (InitialCatalog.Equals (restrictions [0]) || string.IsNullOrEmpty (restrictions [0] as string) || string.IsNullOrEmpty (restrictions [1] as string)) {
				return sql;
			} else {
				return "USE " + QuoteIdentifier (restrictions [0] as string) + " \n" + sql + " \nUSE " + QuoteIdentifier (InitialCatalog);
			}
		}

		/// <summary>
		/// Wraps a name in square brackets and doubles any closing bracket, so "a]b" becomes
		/// "[a]]b]".
		/// </summary>
		private static string QuoteIdentifier (string name)
		{
			return "[" + name.Replace ("]", "]]") + "]";
		}

		/// <summary>
		/// Builds a query returning sixteen columns, col1 through col16, one per foreign-key slot,
		/// each holding "localcolumn=referencedcolumn" from col_name over fokeyN and refkeyN. The
		/// readers stop at the first slot whose text before "=" is empty.
		/// </summary>
		private string BuildForeignKeyColumnSQL (string fkName, string schemaName)
		{
			string ret = "SELECT \n";
			string fkFieldString = @"   col{0}  = col_name(tableid, fokey{0},  frgndbid) + '=' + col_name(reftabid, refkey{0},  pmrydbid)";
			// The {0} catalog placeholders here are not formatted in this method; they stay for
			// the FormatSQL2 call that the caller makes on the finished string.
			string tableRefString = @"FROM {0}.dbo.sysreferences r, {0}.dbo.sysobjects o, {0}.dbo.sysusers u "; 
			string whereString = @"WHERE r.constrid = o.id and o.name = '{0}' and o.type = 'RI' and o.uid = u.uid and u.name = '{1}'";
			
			// i runs 1 to 16, and only the last field omits the trailing comma so the select list
			// ends cleanly before FROM.
			for (int i = 1; i < 17; i++) {
				string fkFiled = string.Format (CultureInfo.CurrentCulture, fkFieldString, i);
				if (i != 16) {
					fkFiled += ",";
				}
				fkFiled += " \n";
				ret += fkFiled;
			}

			// Only the WHERE clause is formatted now, with the constraint name and owner name
			// quote-doubled, so the finished text still carries the {0} placeholders of the FROM
			// clause.
			string sql = ret + tableRefString + string.Format (CultureInfo.CurrentCulture, whereString,
			                                                   fkName == null ? null : fkName.Replace ("'", "''"),
			                                                   schemaName == null ? null : schemaName.Replace ("'", "''"));

			return sql;
		}

		/// <summary>
		/// Read lazily from the connection's DefaultCatalog source information and cached in
		/// initialCatalog. A null result is not cached, so it is asked for again on the next use.
		/// </summary>
		private string InitialCatalog {
			get {
				if (initialCatalog == null) {
					initialCatalog = Connection.SourceInformation ["DefaultCatalog"] as string;
				}

				return initialCatalog;
			}
		}

		/// <summary>
		/// Runs fkEnumerationSql and, for each constraint row, a second query built by
		/// BuildForeignKeyColumnSQL, so the number of queries is one plus the number of foreign
		/// keys. Columns are read by position, so they must follow the template's select order.
		/// </summary>
		private DataReader EnumerateForeignKey (DbConnection conn, object [] items, object [] restrictions, string sort, object [] parameters)
		{
			DataTable OutputTable = new DataTable ();
			OutputTable.Columns.Add("Catalog", typeof(string));
			OutputTable.Columns.Add("Schema", typeof(string));
			OutputTable.Columns.Add("Table", typeof(string));
			OutputTable.Columns.Add("Name", typeof(string));
			OutputTable.Columns.Add("ReferencedTableCatalog", typeof(string));
			OutputTable.Columns.Add("ReferencedTableSchema", typeof(string));
			OutputTable.Columns.Add("ReferencedTableName", typeof(string));
			OutputTable.Columns.Add("ReferencedTableColumns", typeof(string));

			DbCommand cmd = conn.CreateCommand ();
			cmd.CommandText = FormatSQL2 (restrictions, fkEnumerationSql);
			DbDataReader resultReader = cmd.ExecuteReader (CommandBehavior.Default);
			if (resultReader.HasRows) {
				while (resultReader.Read()) {
					DataRow newRow = OutputTable.NewRow();
					newRow["Catalog"] = resultReader.GetValue (0);
					newRow["Schema"] = resultReader.GetValue (1);
					newRow["Table"] = resultReader.GetValue (2);
					newRow["Name"] = resultReader.GetValue (3);
					newRow["ReferencedTableCatalog"] = resultReader.GetValue (4);
					newRow["ReferencedTableSchema"] = resultReader.GetValue (5);
					newRow["ReferencedTableName"] = resultReader.GetValue (6);

					DbCommand cmd2 = conn.CreateCommand ();
					// The second query uses the constraint name just read and restrictions[1] as
					// the owner, and goes through FormatSQL2 so its FROM clause points at the same
					// catalog.
					cmd2.CommandText = FormatSQL2 (restrictions, BuildForeignKeyColumnSQL (newRow ["Name"] as string, restrictions [1] as string));

					DbDataReader resultReader2 = cmd2.ExecuteReader (CommandBehavior.Default);
					
					ArrayList joinList = new ArrayList ();
					if (resultReader2.HasRows) {
						while (resultReader2.Read()) {
							for (int colIndex = 0; colIndex < 16; colIndex++) {
								// Slot text such as "cust_id=id" splits into local and referenced
								// names, and only the referenced part is kept. The first slot with
								// an empty local part ends the scan of that row.
								string [] colNames = (resultReader2.GetValue (colIndex) as string).Split('=');
								if (colNames [0].Equals ("")) {
									break;
								} else {
									joinList.Add (colNames [1]);
								}
							}
						}
					}
					resultReader2.Close ();
					
					// Referenced columns are joined with ", ", e.g. slots "a=x" and "b=y" give "x,
					// y"; a key with no filled slots gives an empty string.
					string columnStr = "";
					object [] joinCols = joinList.ToArray();
					for (int i = 0; i < joinCols.Length; i++) {
						columnStr += joinCols [i];
						if (i < joinCols.Length - 1) {
							columnStr += ", ";
						}
					}
					newRow ["ReferencedTableColumns"] = columnStr;
					OutputTable.Rows.Add (newRow);
				}
			}
			resultReader.Close ();

			return new AdoDotNetDataTableReader (OutputTable);
		}

		/// <summary>
		/// Shared by the Index, PrimaryKey and UniqueConstraint requests, which differ only in the
		/// template passed as sql. That template must select catalog, schema, table and index name
		/// in that order, and each index row costs one key-count query plus one query per key
		/// column.
		/// </summary>
		private DataReader EnumerateIndexObject (DbConnection conn, object [] items, object [] restrictions, string sort, object [] parameters, string sql)
		{
			DataTable OutputTable = new DataTable ();
			OutputTable.Columns.Add ("Catalog", typeof(string));
			OutputTable.Columns.Add ("Schema", typeof(string));
			OutputTable.Columns.Add ("Table", typeof(string));
			OutputTable.Columns.Add ("Name", typeof(string));
			OutputTable.Columns.Add ("ReferredColumns", typeof(string));

			DbCommand cmd = conn.CreateCommand ();
			cmd.CommandText = FormatSQL2 (restrictions, sql);

			DbDataReader resultReader = cmd.ExecuteReader (CommandBehavior.Default);
			if (resultReader.HasRows) {
				while (resultReader.Read()) {
					DataRow newRow = OutputTable.NewRow ();
					newRow ["Catalog"] = resultReader.GetValue (0);
					newRow ["Schema"] = resultReader.GetValue (1);
					newRow ["Table"] = resultReader.GetValue (2);
					newRow ["Name"] = resultReader.GetValue (3);

					cmd = conn.CreateCommand ();
					// The index name is quote-doubled and concatenated in, while {0}, {1} and {2}
					// come from the restrictions. For indid 0 or 1 the stored keycnt is used as
					// is, otherwise it is reduced by one, e.g. indid 2 with keycnt 3 gives 2
					// positions to read.
					cmd.CommandText = FormatSQL2 (restrictions, "SELECT case when indid < 2 then keycnt when indid >=2 then keycnt-1 end as keycount FROM {0}.dbo.sysindexes WHERE id = object_id('{1}.{2}') AND name = '" + newRow ["Name"].ToString ().Replace ("'", "''") + "'");
					int keycnt = (int) cmd.ExecuteScalar ();

					ArrayList indexArr = new ArrayList ();
					for (int i = 1; i <= keycnt; i++) {
						// index_col is asked for positions 1 through keycnt in order. Null or
						// empty results are skipped, so the joined list holds only the names the
						// server returned, in key order.
						cmd.CommandText = FormatSQL2 (restrictions, "SELECT index_col('{1}.{2}', i.indid, " + i + ") FROM {0}.dbo.sysindexes i WHERE id = object_id('{1}.{2}') AND name = '" + newRow ["Name"].ToString ().Replace ("'", "''") + "'");
						object index = cmd.ExecuteScalar ();
						if (!string.IsNullOrEmpty (index as string)) {
							indexArr.Add (index);
						}
					}
					
					string indexStr = "";
					object [] indexes = indexArr.ToArray();
					for (int i = 0; i < indexes.Length; i++) {
						indexStr += indexes [i];
						if (i < indexes.Length - 1) {
							indexStr += ", ";
						}
					}
					
					newRow ["ReferredColumns"] = indexStr;
					
					OutputTable.Rows.Add (newRow);
				}
			}
			resultReader.Close ();
			
			return new AdoDotNetDataTableReader (OutputTable);
		}

		/// <summary>
		/// Lists primary and unique keys of one table in a single query. IsPrimary is true only
		/// when the fifth column is the string "YES", which ukEnumerationSql produces from status
		/// bit 2048.
		/// </summary>
		private DataReader EnumerateTableUniqueKey (DbConnection conn, object [] items, object [] restrictions, string sort, object [] parameters)
		{
			DataTable OutputTable = new DataTable ();
			OutputTable.Columns.Add("Catalog", typeof(string));
			OutputTable.Columns.Add("Schema", typeof(string));
			OutputTable.Columns.Add("Table", typeof(string));
			OutputTable.Columns.Add("Name", typeof(string));
			OutputTable.Columns.Add("IsPrimary", typeof(bool));
			
			DbCommand cmd = conn.CreateCommand ();
			cmd.CommandText = FormatSQL2 (restrictions, ukEnumerationSql);
			DbDataReader resultReader = cmd.ExecuteReader (CommandBehavior.Default);
			if (resultReader.HasRows) {
				while (resultReader.Read()) {
					DataRow newRow = OutputTable.NewRow();
					newRow["Catalog"] = resultReader.GetValue (0);
					newRow["Schema"] = resultReader.GetValue (1);
					newRow["Table"] = resultReader.GetValue (2);
					newRow["Name"] = resultReader.GetValue (3);
					newRow["IsPrimary"] = resultReader.GetValue (4).Equals ("YES") ? true : false;
				
					OutputTable.Rows.Add (newRow);
				}	
			}
			resultReader.Close ();

			return new AdoDotNetDataTableReader (OutputTable);
		}

		/// <summary>
		/// Needs four restrictions, the fourth being the key name that fills {3}, and produces one
		/// row per key column of that key. The key-count rule matches EnumerateIndexObject's:
		/// keycnt for indid below 2, keycnt minus one otherwise.
		/// </summary>
		private DataReader EnumerateTableUniqueKeyColumn (DbConnection conn, object [] items, object [] restrictions, string sort, object [] parameters)
		{
			DataTable OutputTable = new DataTable ();
			OutputTable.Columns.Add("Catalog", typeof(string));
			OutputTable.Columns.Add("Schema", typeof(string));
			OutputTable.Columns.Add("Table", typeof(string));
			OutputTable.Columns.Add("TableUniqueKey", typeof(string));
			OutputTable.Columns.Add("Name", typeof(string));
			OutputTable.Columns.Add("Ordinal", typeof(int));
			
			DbCommand cmd = conn.CreateCommand ();
			cmd.CommandText = FormatSQL2 (restrictions, keycountSql + "WHERE id = object_id('{1}.{2}') AND name = '{3}'");
			int keycnt = (int) cmd.ExecuteScalar ();

			ArrayList indexArr = new ArrayList ();
			for (int i = 1; i <= keycnt; i++) {
				cmd.CommandText = FormatSQL2 (restrictions, "SELECT index_col('{1}.{2}', i.indid, " + i + ") FROM {0}.dbo.sysindexes i WHERE id = object_id('{1}.{2}') AND name = '{3}'");
				object index = cmd.ExecuteScalar ();
				// Only null results are skipped here, unlike the index enumeration, which also
				// drops empty strings.
				if (index != null) {
					indexArr.Add (index);
				}
			}
			
			foreach (object columnName in indexArr) {
				DataRow newRow = OutputTable.NewRow();
				newRow ["Catalog"] = restrictions [0];
				newRow ["Schema"] = restrictions [1];
				newRow ["Table"] = restrictions [2];
				newRow ["TableUniqueKey"] = restrictions [3];
				newRow ["Name"] = columnName as string;
				// Ordinal is the 1-based position among the collected columns, so with columns a
				// and b they get 1 and 2, with no gaps even if a position returned null.
				newRow ["Ordinal"] = OutputTable.Rows.Count + 1;
				
				OutputTable.Rows.Add (newRow);
			}
			
			return new AdoDotNetDataTableReader (OutputTable);
		}
		
		/// <summary>
		/// Uses the same query as the ForeignKey request but keeps only the referenced schema and
		/// table. Column 4, the referenced catalog, is skipped, so positions 5 and 6 must stay
		/// schema and table name.
		/// </summary>
		private DataReader EnumerateTableForeignKey (DbConnection conn, object [] items, object [] restrictions, string sort, object [] parameters)
		{
			DataTable OutputTable = new DataTable ();
			OutputTable.Columns.Add("Catalog", typeof(string));
			OutputTable.Columns.Add("Schema", typeof(string));
			OutputTable.Columns.Add("Table", typeof(string));
			OutputTable.Columns.Add("Name", typeof(string));
			OutputTable.Columns.Add("ReferencedTableSchema", typeof(string));
			OutputTable.Columns.Add("ReferencedTable", typeof(string));

			DbCommand cmd = conn.CreateCommand ();
			cmd.CommandText = FormatSQL2 (restrictions, fkEnumerationSql);
			DbDataReader resultReader = cmd.ExecuteReader (CommandBehavior.Default);
			if (resultReader.HasRows) {
				while (resultReader.Read()) {
					DataRow newRow = OutputTable.NewRow();
					newRow["Catalog"] = resultReader.GetValue (0);
					newRow["Schema"] = resultReader.GetValue (1);
					newRow["Table"] = resultReader.GetValue (2);
					newRow["Name"] = resultReader.GetValue (3);
					newRow["ReferencedTableSchema"] = resultReader.GetValue (5);
					newRow["ReferencedTable"] = resultReader.GetValue (6);
					
					OutputTable.Rows.Add (newRow);
				}
			}
			resultReader.Close ();

			return new AdoDotNetDataTableReader (OutputTable);
		}

		/// <summary>
		/// Collects the table's constraint names first, under the template's conditions on
		/// frgndbname and pmrydbname, then queries the column slots of each constraint, giving one
		/// row per local/referenced column pair.
		/// </summary>
		private DataReader EnumerateTableForeignKeyColumn (DbConnection conn, object [] items, object [] restrictions, string sort, object [] parameters)
		{
			DataTable OutputTable = new DataTable ();
			OutputTable.Columns.Add("Catalog", typeof(string));
			OutputTable.Columns.Add("Schema", typeof(string));
			OutputTable.Columns.Add("Table", typeof(string));
			OutputTable.Columns.Add("TableForeignKey", typeof(string));
			OutputTable.Columns.Add("Name", typeof(string));
			OutputTable.Columns.Add("ReferencedColumn", typeof(string));
			OutputTable.Columns.Add("Ordinal", typeof(int));

			DbCommand cmd = conn.CreateCommand ();
			cmd.CommandText = FormatSQL2 (restrictions, "SELECT object_name(constrid,frgndbid) FROM {0}.dbo.sysreferences WHERE tableid = object_id('{1}.{2}') AND frgndbname = null AND pmrydbname = null");
			
			DbDataReader resultReader = cmd.ExecuteReader (CommandBehavior.Default);
			ArrayList indexArr = new ArrayList ();
			if (resultReader.HasRows) {
				while (resultReader.Read()) {
					indexArr.Add (resultReader.GetValue(0));
				}
			}
			
			if (indexArr.Count > 0) {
				foreach(object fkName in indexArr) {
					cmd = conn.CreateCommand ();
					cmd.CommandText = FormatSQL2 (restrictions, BuildForeignKeyColumnSQL (fkName as string, restrictions [1] as string));
					
					// Closes the reader from the previous step before the next one runs. On the
					// first pass this is the name reader, whose values are already copied into
					// indexArr, and on later passes it is the previous constraint's reader.
					resultReader.Close ();
					resultReader = cmd.ExecuteReader (CommandBehavior.Default);
					if (resultReader.HasRows) {
						while (resultReader.Read()) {
							for (int colIndex = 0; colIndex < 16; colIndex++) {
								string [] colNames = (resultReader.GetValue (colIndex) as string).Split('=');
								if (colNames [0].Equals ("")) {
									break;
								} else {
									DataRow newRow = OutputTable.NewRow();
									newRow["Catalog"] = restrictions [0];
									newRow["Schema"] = restrictions [1];
									newRow["Table"] = restrictions [2];
									newRow["TableForeignKey"] = fkName as string;
									newRow["Name"] = colNames [0];
									newRow["ReferencedColumn"] = colNames [1];
									// Ordinal is the slot number, 1 to 16, so it follows the key's
									// column order within that constraint.
									newRow["Ordinal"] = colIndex + 1;
									OutputTable.Rows.Add (newRow);
								}
							}
						}
					}
				}
			}
			// Closes whichever reader was opened last: the name reader when no constraint was
			// found, otherwise the last column reader.
			resultReader.Close ();
			
			return new AdoDotNetDataTableReader (OutputTable);
		}
		
		#region Constants for EnumerateObjects
		/// <summary>
		/// The root row reports the server name, the catalog given as {0} and the current user as
		/// schema.
		/// </summary>
		const string rootEnumerationSql = "SELECT " +
		  "  [Server] = @@servername, " +
		  "  [InitialCatalog] = '{0}', " +
		  "  [Schema] = user";

        /// <summary>
        /// Lists databases from master, leaving out rows whose status has bit 32 set, sorted by the
        /// first column, the name.
        /// </summary>
        const string catalogEnumerationSql = "SELECT " +
		  "  [Name] = name, " +
		  "  [CreateDate] = crdate, " +
		  "  [DumpDate] = dumptrdate " +
		  "FROM " +
		  "  master.dbo.sysdatabases " +
		  "WHERE " +
		  "  (status & 32) != 32 " +
		  "ORDER BY 1";

        /// <summary>
        /// Formatted with FormatSQL only, so no USE wrap is added; the catalog comes only from the
        /// qualified table name. Rows whose uid equals gid are left out.
        /// </summary>
        const string schemaEnumerationSql = "SELECT " +
		  "  [Catalog] = '{0}', " +
		  "  [Name] = u.name " +
		  "FROM " +
		  "  {0}.dbo.sysusers u " +
		  "WHERE u.uid != u.gid";

        /// <summary>
        /// Defaults and rules (below) take the same shape: objects of one type whose first
        /// sysprocedures row does not have status bit 4096 set, filtered by owner with LIKE so the
        /// "%" schema matches all owners.
        /// </summary>
        const string defaultEnumerationSql = "SELECT " +
		  "  [Catalog] = '{0}', " +
		  "  [Schema] = u.name, " +
		  "  [Name] = o.name " +
		  "FROM " +
		  "  {0}.dbo.sysobjects o, {0}.dbo.sysusers u, {0}.dbo.sysprocedures p " +
		  "WHERE " +
		  "  o.uid = u.uid AND u.name like '{1}' " +
		  "  AND o.id = p.id AND p.sequence = 0 " +
		  "  AND p.status & 4096 != 4096 " +
		  "  AND o.type = 'D'";

		/// <summary>
		/// Tables or views with sysstat2 bit 1024 set, leaving out names that appear in the same
		/// sysattributes pairing that wsAsTableEnumerationSql lists, so those objects are not
		/// listed twice.
		/// </summary>
		const string proxyTableEnumerationSql = "SELECT " +
		  "  [Catalog] = '{0}', " +
		  "  [Schema] = u.name, " +
		  "  [Name] = o.name, " +
		  "  [Type] = o.type " +
		  "FROM " +
		  "  {0}.dbo.sysobjects o, {0}.dbo.sysusers u " +
		  "WHERE " +
		  "  o.uid = u.uid AND u.name like '{1}' " +
		  "  AND (o.type = 'U' OR o.type = 'S' OR o.type = 'V') " +
		  "  AND ((o.sysstat2&1024)=1024) " +
		  "  AND o.name NOT IN (SELECT substring (object_name(sa1.object),1,30) FROM {0}.dbo.sysattributes sa1, {0}.dbo.sysattributes sa2 WHERE sa1.class=18 AND sa1.char_value!= null AND sa1.object_cinfo = sa2.object_cinfo AND sa1.object_type='P' AND sa2.object_type='WF')";

		const string ruleEnumerationSql = "SELECT " +
		  "  [Catalog] = '{0}', " +
		  "  [Schema] = u.name, " +
		  "  [Name] = o.name " +
		  "FROM " +
		  "  {0}.dbo.sysobjects o, {0}.dbo.sysusers u, {0}.dbo.sysprocedures p " +
		  "WHERE " +
		  "  o.uid = u.uid AND u.name like '{1}' " +
		  "  AND o.id = p.id AND p.sequence = 0 " +
		  "  AND p.status & 4096 != 4096 " +
		  "  AND o.type = 'R'";

		const string spEnumerationSql = "SELECT " +
		  "  [Catalog] = '{0}', " +
		  "  [Schema] = u.name, " +
		  "  [Name] = o.name " +
		  "FROM " +
		  "  {0}.dbo.sysusers u, {0}.dbo.sysobjects o " +
		  "WHERE " +
		  "  u.uid=o.uid AND u.name like '{1}' AND o.type='P'";

		/// <summary>
		/// Echoes the procedure name given as {2}. IsOutput carries raw status2, which
		/// EnumerateObjects reads as input only when it is 0. Precision and scale fall back to 0.
		/// </summary>
		const string spParaEnumerationSql = "SELECT " +
		  "  [Catalog] = '{0}', " + 
		  "  [Schema] = u.name, " +
		  "  [StoredProcedure] = '{2}', " +
		  "  [Name] = c.name, " +
		  "  [Ordinal] = c.colid, " +
		  "  [SystemType] = t.name, " +
		  "  [Length] = c.length, " +
		  "  [Precision] = (CASE WHEN c.prec = NULL THEN 0 ELSE c.prec END), " +
		  "  [Scale] = (CASE WHEN c.scale = NULL THEN 0 ELSE c.scale END), " +
		  "  [IsOutput] = c.status2 " +
		  "FROM " +
		  "  {0}.dbo.sysusers u, {0}.dbo.sysobjects o, {0}.dbo.syscolumns c " +
		  "  JOIN {0}.dbo.systypes t ON c.usertype = t.usertype " +
		  "WHERE " +
		  "  c.id = object_id('{1}.{2}') AND c.id = o.id AND o.uid = u.uid";

		/// <summary>
		/// Complements proxyTableEnumerationSql: same owner filter, but only objects without
		/// sysstat2 bit 1024. Type is 1 for 'U' objects and 2 for the remaining 'S' ones.
		/// </summary>
		const string tableEnumerationSql = "SELECT " +
		  "  [Catalog] = '{0}', " +
		  "  [Schema] = u.name, " +
		  "  [Name] = o.name, " +
		  "  [Type] = (CASE WHEN o.type = 'U' THEN 1 ELSE 2 END) " +
		  "FROM " +
		  "  {0}.dbo.sysobjects o, {0}.dbo.sysusers u " +
		  "WHERE " +
		  "  o.uid = u.uid AND u.name like '{1}' " +
		  "  AND (o.type = 'U' OR o.type = 'S') " +
		  "  AND ((o.sysstat2&1024)<>1024)";

		/// <summary>
		/// The *= operators are Transact-SQL outer joins, so a column without a default or extended
		/// type still appears. SystemType prefers the sysxtypes name, then get_xtypename, then the
		/// systypes name. Nullable is YES when status bit 8 is set.
		/// </summary>
		const string columnEnumerationSql = "SELECT " +
		  "  [Catalog] = '{0}', " +
		  "  [Schema] = u.name, " +
		  "  [Table] = o.name, " +
		  "  [Name] = c.name, " +
		  "  [Ordinal] = c.colid, " +
		  "  [SystemType] = isnull(x.xtname, isnull(get_xtypename(c.xtype,c.xdbid), t.name)), " +
		  "  [Length] = c.length, " +
		  "  [Precision] = (CASE WHEN c.prec = NULL THEN 0 ELSE c.prec END), " +
		  "  [Scale] = (CASE WHEN c.scale = NULL THEN 0 ELSE c.scale END), " +
		  "  [Nullable] = (CASE WHEN c.status&8=8 THEN 'YES' ELSE 'NO' END), " +
		  "  [Default] = c1.text " +
		  "FROM " +
		  "  {0}.dbo.syscolumns c, {0}.dbo.sysobjects o, {0}.dbo.sysusers u, {0}.dbo.syscomments c1, {0}.dbo.sysprocedures p, {0}.dbo.systypes t, {0}.dbo.sysxtypes x " +
		  "WHERE " +
		  "  o.uid = u.uid AND u.name like '{1}' AND o.name = '{2}' " +
		  "  AND c.id = o.id AND c.cdefault *= c1.id " +
		  "  AND c.cdefault *= p.id AND p.sequence = 0 " +
		  "  AND c.usertype *= t.usertype " +
		  "  AND c.xtype *= x.xtid";

		/// <summary>
		/// Two parts joined by UNION: Type 1 rows are constraints referenced from a column's domain
		/// and carry that column name, Type 2 rows are the table's other constraints with Column
		/// 'N/A'. Both parts keep only owner 'dbo' and constraints with status bit 128.
		/// </summary>
		const string ccEnumerationSql = "SELECT " +
			"  [Catalog] = '{0}', " +
		  "  [Schema] = '{1}', " +
		  "  [Table] = '{2}', " +
		  "  [Name] = x.conname, " +
		  "  [Type] = 1, " +
		  "  [Column] = colname " +
	    "FROM ( " +
	      "  SELECT " +
	      "    c.name colname, o.name conname, o.id " +
	      "  FROM " +
	      "    {0}.dbo.syscolumns c, {0}.dbo.sysobjects o " +
	      "  WHERE o.id = c.domain AND c.id = object_id('{1}.{2}') " +
	    ") x " +
		    "JOIN ( " +
		    "  SELECT " +
		    "    u.name, o.name conname, o.id " +
		    "  FROM " +
		    "    {0}.dbo.sysconstraints a, {0}.dbo.sysobjects o, {0}.dbo.sysusers u " +
		    "  WHERE " +
		    "    u.uid=o.uid AND u.name = 'dbo' AND a.tableid = object_id('{1}.{2}') " +
		    "    AND a.status & 128 = 128 " +
		    "    AND a.constrid IN (SELECT [domain] FROM {0}.dbo.syscolumns WHERE id = object_id('{1}.{2}')) AND o.id = a.constrid " +
		    ") y ON x.id = y.id " +
	    "UNION SELECT " +
	    "  [Catalog] = '{0}', " +
	    "  [Schema] = '{1}', " +
	    "  [Table] = '{2}', " +
	    "  [Name] = o.name, " +
	    "  [Type] = 2, " +
	    "  [Column] = 'N/A' " +
	    "FROM " +
	    "  {0}.dbo.sysconstraints a, {0}.dbo.sysobjects o, {0}.dbo.sysusers u " +
	    "WHERE " +
	    "  a.tableid = object_id('{1}.{2}') AND u.uid=o.uid AND u.name = 'dbo' " +
	    "  AND a.status & 128 = 128 " +
	    "  AND a.constrid NOT IN (SELECT [domain] FROM {0}.dbo.syscolumns WHERE id = object_id('{1}.{2}')) AND o.id = a.constrid";

		/// <summary>
		/// The column order here is read by position in EnumerateForeignKey and
		/// EnumerateTableForeignKey. ReferencedTableCatalog falls back to the requested catalog
		/// when pmrydbname is null.
		/// </summary>
		const string fkEnumerationSql = "SELECT " +
		    "  [Catalog] = '{0}', " +
		    "  [Schema] = u.name, " +
		    "  [Table] = '{2}', " +
		    "  [Name] = object_name(r.constrid, r.frgndbid), " +
		    "  [ReferencedTableCatalog] = (CASE WHEN r.pmrydbname = null THEN '{0}' ELSE r.pmrydbname END), " +
		    "  [ReferencedTableSchema] = u1.name, " +
		    "  [ReferencedTableName] = o1.name " +
		    "FROM " +
		    "  {0}.dbo.sysusers u, {0}.dbo.sysusers u1, {0}.dbo.sysreferences r, {0}.dbo.sysobjects o, " +
		    " {0}.dbo.sysobjects o1 " +
		    "WHERE " +
		    "  r.tableid = object_id('{1}.{2}') AND o1.id = r.reftabid AND r.tableid = o.id " +
		    "  AND o.uid = u.uid AND u.name like '{1}' " +
		    "  AND o1.uid = u1.uid AND r.frgndbname = null AND r.pmrydbname = null";

		/// <summary>
		/// Leaves out indexes with status2 bit 2, which the primary-key, unique-constraint and
		/// unique-key templates require, so plain indexes and key indexes come from separate lists.
		/// </summary>
		const string indexEnumerationSql = "SELECT " +
		  "  [Catalog] = '{0}', " +
		  "  [Schema] = u.name, " +
		  "  [Table] = '{2}', " +
		  "  [Name] = i.name " +
		  "FROM " +
		  "  {0}.dbo.sysusers u, {0}.dbo.sysindexes i, {0}.dbo.sysobjects o " +
		  "WHERE " +
		  "  i.id = object_id('{1}.{2}') " +
		  "  AND i.id = o.id " +
		  "  AND o.uid = u.uid " +
		  "  AND i.indid BETWEEN 1 AND 254 " +
		  "  AND ((i.status & 16 = 16 OR i.status2 & 512 = 512) OR (i.status & 16 = 0 AND i.status2 & 512 = 0)) " +
		  "  AND i.status2 & 2 <> 2";

		/// <summary>
		/// Primary keys and unique constraints (below) both need status2 bit 2 and differ only in
		/// status bit 2048: set for primary keys, clear for unique constraints.
		/// </summary>
		const string pkEnumerationSql = "SELECT " +
		  "  [Catalog] = '{0}', " +
		  "  [Schema] = u.name, " +
		  "  [Table] = '{2}', " +
		  "  [Name] = i.name " +
		  "FROM " +
		  "  {0}.dbo.sysusers u, {0}.dbo.sysindexes i, {0}.dbo.syssegments s, {0}.dbo.sysobjects o " +
		  "WHERE " +
		  "  i.id = object_id('{1}.{2}') " +
		  "  AND i.id = o.id " +
		  "  AND o.uid = u.uid " +
		  "  AND i.segment = s.segment " +
		  "  AND i.indid > 0 " +
		  "  AND i.status2 & 2 = 2 " +
		  "  AND i.status & 2048 = 2048";

		/// <summary>
		/// Triggers are matched to the table named {2} through deltrig, with the owner filtered by
		/// LIKE on {1}.
		/// </summary>
		const string triggerEnumerationSql = "SELECT " +
		  "  [Catalog] = '{0}', " +
		  "  [Schema] = ru.name, " +
		  "  [Table] = '{2}', " +
		  "  [Name] = tr.name " +
		  "FROM " +
		  "  {0}.dbo.sysobjects tr, {0}.dbo.sysobjects tb, {0}.dbo.sysusers ru, {0}.dbo.sysusers tu " +
		  "WHERE " +
		  "  tr.type='TR' and tr.deltrig = tb.id and tu.uid = tb.uid and ru.name like '{1}' and tb.name='{2}' " +
		  "  and ru.uid = tu.uid";

		const string ucEnumerationSql = "SELECT " +
		  "  [Catalog] = '{0}', " +
		  "  [Schema] = u.name, " +
		  "  [Table] = '{2}', " +
		  "  [Name] = i.name " +
		  "FROM " +
		  "  {0}.dbo.sysusers u, {0}.dbo.sysindexes i, {0}.dbo.syssegments s, {0}.dbo.sysobjects o " +
		  "WHERE " +
		  "  i.id = object_id('{1}.{2}') " +
		  "  AND i.id = o.id " +
		  "  AND o.uid = u.uid " +
		  "  AND i.segment = s.segment " +
		  "  AND i.indid > 0 " +
		  "  AND i.status2 & 2 = 2 " +
		  "  AND i.status & 2048 <> 2048";

		const string udfEnumerationSql = "SELECT " +
		  "  [Catalog] = '{0}', " +
		  "  [Schema] = u.name, " +
		  "  [Name] = o.name " +
		  "FROM " +
		  "  {0}.dbo.sysusers u, {0}.dbo.sysobjects o " +
		  "WHERE " +
		  "  u.uid = o.uid AND u.name like '{1}' " +
		  "  AND o.type='SF'";

		const string udfParaEnumerationSql = "SELECT " +
		  "  [Catalog] = '{0}', " + 
		  "  [Schema] = u.name, " +
		  "  [UserDefinedFunction] = '{2}', " +
		  "  [Name] = c.name, " +
		  "  [Ordinal] = c.colid, " +
		  "  [SystemType] = t.name, " +
		  "  [Length] = c.length, " +
		  "  [Precision] = (CASE WHEN c.prec = NULL THEN 0 ELSE c.prec END), " +
		  "  [Scale] = (CASE WHEN c.scale = NULL THEN 0 ELSE c.scale END), " +
		  "  [IsOutput] = c.status2 " +
		  "FROM " +
		  "  {0}.dbo.sysusers u, {0}.dbo.sysobjects o, {0}.dbo.syscolumns c " +
		  "  JOIN {0}.dbo.systypes t ON c.usertype = t.usertype " +
		  "WHERE " +
		  "  c.id = object_id('{1}.{2}') AND c.id = o.id AND o.uid = u.uid";

		/// <summary>
		/// User types are systypes rows with usertype 100 or above, and the base type is the row
		/// with the lowest usertype sharing the same type code. The inner systypes is unqualified,
		/// so it resolves in the current database, which FormatSQL2's USE wrap controls.
		/// </summary>
		const string udtEnumerationSql = "SELECT " +
		  "  [Catalog] = '{0}', " +
		  "  [Schema] = u.name, " +
		  "  [Name] = t.name, " +
		  "  [BaseType] = t1.name " +
		  "FROM " +
		  "  {0}.dbo.systypes t, {0}.dbo.sysusers u, {0}.dbo.systypes t1 " +
		  "WHERE " +
		  "  t.uid = u.uid AND u.name like '{1}' " +
		  "  AND t1.usertype = ( " +
		  "        SELECT MIN(usertype) " +
		  "        FROM systypes WHERE type = t.type " +
		  "  ) AND t.type = t1.type AND t.usertype >= 100";

		const string viewEnumerationSql = "SELECT " +
		  "  [Catalog] = '{0}', " +
		  "  [Schema] = u.name, " +
		  "  [Name] = o.name, " +
		  "  [Type] = o.type " +
		  "FROM " +
		  "  {0}.dbo.sysobjects o, {0}.dbo.sysusers u " +
		  "WHERE " +
		  "  o.uid = u.uid AND u.name like '{1}' " +
		  "  AND o.type = 'V' " +
		  "  AND ((o.sysstat2&1024)<>1024)";

		const string vcEnumerationSql = "SELECT " +
		  "  [Catalog] = '{0}', " + 
		  "  [Schema] = u.name, " +
		  "  [View] = o.name, " +
		  "  [Name] = c.name, " +
		  "  [Ordinal] = c.colid, " +
		  "  [SystemType] = isnull(x.xtname, isnull(get_xtypename(c.xtype,c.xdbid), t.name)), " +
		  "  [Length] = c.length, " +
		  "  [Precision] = (CASE WHEN c.prec = NULL THEN 0 ELSE c.prec END), " +
		  "  [Scale] = (CASE WHEN c.scale = NULL THEN 0 ELSE c.scale END), " +
		  "  [Nullable] = (CASE WHEN c.status&8=8 THEN 'YES' ELSE 'NO' END), " +
		  "  [Default] = c1.text " +
		  "FROM " +
		  "  {0}.dbo.syscolumns c, {0}.dbo.sysobjects o, {0}.dbo.sysusers u, {0}.dbo.syscomments c1, {0}.dbo.sysprocedures " +
		  "  p, {0}.dbo.systypes t, {0}.dbo.sysxtypes x " +
		  "WHERE " +
		  "  o.uid = u.uid AND u.name like '{1}' AND o.name = '{2}' " +
		  "  AND c.id = o.id AND c.cdefault *= c1.id " +
		  "  AND c.cdefault *= p.id AND p.sequence = 0 " +
		  "  AND c.usertype *= t.usertype " +
		  "  AND c.xtype *= x.xtid";

		const string iotEnumerationSql = "SELECT " +
		  "  [Catalog] = '{0}', " +
		  "  [Schema] = u.name, " +
		  "  [View] = '{2}', " +
		  "  [Name] = o.name " +
		  "FROM " +
		  "  {0}.dbo.sysobjects o, {0}.dbo.sysusers u " +
		  "WHERE " +
		  "  o.type='IT' AND o.deltrig = object_id('{1}.{2}') AND o.uid = u.uid";

		/// <summary>
		/// Reads web-service entries by pairing class 18 sysattributes rows of object type 'P' and
		/// 'WF' on object_cinfo. Schema, name, URI and method are cut to 30, 30, 120 and 40
		/// characters.
		/// </summary>
		const string wsAsTableEnumerationSql = "SELECT " +
		  "  [Catalog] = '{0}', " +
		  "  [Schema] = convert(varchar(30), user_name(sa2.object_info1)), " +		  
		  "  [Name] = substring (object_name(sa1.object),1,30), " +
		  "  [WsdlURI] = convert (varchar(120),sa2.text_value), " +
		  "  [Method] = substring (sa1.char_value,1,40), " +
		  "  [Timeout] = sa1.object_info1 " +
		  "FROM {0}.dbo.sysattributes sa1, {0}.dbo.sysattributes sa2 WHERE sa1.class=18 AND sa1.char_value!= null AND sa1.object_cinfo = sa2.object_cinfo AND sa1.object_type='P' AND sa2.object_type='WF'";

		/// <summary>
		/// Has no placeholders and uses an unqualified systypes, so it always reads the current
		/// database. usertype values 1 to 99 are kept, minus the listed names.
		/// </summary>
		const string dataTypeEnumerationSql = "SELECT " +
		  "  [Name] = name " +
		  "FROM " +
		  "  systypes " +
		  "WHERE " +
		  "  usertype < 100 AND usertype > 0 AND name NOT IN ('bigdatetimen', 'bigtimen', 'floatn', 'datetimn', 'numericn', 'decimaln', 'moneyn', 'intn', 'daten', 'timen', 'uintn')";

		/// <summary>
		/// Combines both key kinds of the two templates above: every index with status2 bit 2, with
		/// IsPrimary derived from status bit 2048 as the text YES or NO.
		/// </summary>
		const string ukEnumerationSql = "SELECT " +
		  "  [Catalog] = '{0}', " +
		  "  [Schema] = u.name, " +
		  "  [Table] = '{2}', " +
		  "  [Name] = i.name, " +
		  "  [IsPrimary] = (CASE WHEN i.status & 2048 = 2048 THEN 'YES' ELSE 'NO' END)" +
		  "FROM " +
		  "  {0}.dbo.sysusers u, {0}.dbo.sysindexes i, {0}.dbo.syssegments s, {0}.dbo.sysobjects o " +
		  "WHERE " +
		  "  i.id = object_id('{1}.{2}') " +
		  "  AND i.id = o.id " +
		  "  AND o.uid = u.uid " +
		  "  AND i.segment = s.segment " +
		  "  AND i.indid > 0 " +
		  "  AND i.status2 & 2 = 2";
		  
		/// <summary>
		/// Ends with a space so callers can append their own WHERE clause directly, as
		/// EnumerateTableUniqueKeyColumn does.
		/// </summary>
		const string keycountSql = "SELECT case when indid < 2 then keycnt when indid >=2 then keycnt-1 end as keycount " +
		 						   "FROM {0}.dbo.sysindexes ";

		#endregion
		/// <summary>
		/// Backing cache for InitialCatalog; it stays null until the connection's source
		/// information supplies a name.
		/// </summary>
		private string initialCatalog;
	}
}
