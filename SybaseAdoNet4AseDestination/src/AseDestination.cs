/*
 * Writes the rows of a data flow pipeline into a database table through an AseConnection and
 * AseBulkCopy. ProvideComponentProperties declares one input, one runtime connection and a
 * TableName property, and Validate rejects an empty table name. AcquireConnections opens the
 * connection, and PreExecute builds a DataTable whose columns follow the input columns in order.
 * Each ProcessInput call copies one pipeline buffer into that table, bulk-copies it to the server
 * and clears it for the next buffer. ReleaseConnections closes the connection at the end.
 */
using Microsoft.SqlServer.Dts.Pipeline;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using System.Data;
using System.Data.Common;
using System;
using Sybase.Data.AseClient;

namespace Sybase.AdoNet4.AseDestination
{
    [DtsPipelineComponent(
    DisplayName = "Sybase AdoNet4 ASE Destination",
    ComponentType = ComponentType.DestinationAdapter,
    CurrentVersion = 0,
    IconResource="Sybase.AdoNet4.AseDestination.Sybase.AdoNet.AseDestination.ico")]
	public class AseDestination : PipelineComponent
	{
		/// <summary>
		/// Values that PerformUpgrade stores in the InvalidValueHandling custom property.
		/// </summary>
		enum InvalidValueHandling
		{
			Ignore,
			FireInformation,
			FireWarning,
			FireError
		} 	

		/// <summary>
		/// Opened in AcquireConnections, used by every bulk copy in ProcessInput and closed in
		/// ReleaseConnections.
		/// </summary>
		AseConnection _sybConn;
				
		/// <summary>
		/// Staging table for one buffer; its columns are built once in PreExecute and its rows are
		/// cleared after each bulk copy.
		/// </summary>
		System.Data.DataTable   _dt; 
		
		/// <summary>
		/// Holds one entry per input column, in the same order as the DataTable columns, so index i
		/// in both refers to the same column.
		/// </summary>
		InputColumn[] _inputCols;//Input Columns

        /// <summary>
        /// Runs only when the stored metadata version is below the attribute's CurrentVersion. It
        /// turns the old boolean RaiseErrorOnInvalidValue into the InvalidValueHandling setting:
        /// true becomes FireError, and false or a missing property becomes Ignore.
        /// </summary>
        public override void PerformUpgrade(int pipelineVersion)
        {
            DtsPipelineComponentAttribute dpca = (DtsPipelineComponentAttribute)Attribute.GetCustomAttribute(GetType(), typeof(DtsPipelineComponentAttribute), false);
            int latestVersion = dpca.CurrentVersion;

            if (ComponentMetaData.Version < latestVersion)
            {
                bool raiseError = false;
                // The catch leaves raiseError false when the old property is absent, so the
                // upgrade goes on.
                try
                {
                    IDTSCustomProperty100 property = ComponentMetaData.CustomPropertyCollection["RaiseErrorOnInvalidValue"];
                    raiseError = (bool)property.Value;
                    ComponentMetaData.CustomPropertyCollection.RemoveObjectByIndex("RaiseErrorOnInvalidValue");
                }
                catch (Exception)
                {
                }
                IDTSCustomProperty100 invalidValueHandlingProp = ComponentMetaData.CustomPropertyCollection["InvalidValueHandling"];
                if (raiseError)
                {
                    invalidValueHandlingProp.Value = InvalidValueHandling.FireError;
                }
                else
                {
                    invalidValueHandlingProp.Value = InvalidValueHandling.Ignore;
                }
            }
            // Set outside the if, so the stored version is stamped with the current one on every
            // call.
            ComponentMetaData.Version = latestVersion;
		}

		//Set up component properties
		public override void ProvideComponentProperties()
		{
			// Clears any existing inputs, outputs, properties and connections before declaring new
			// ones, so calling this again does not duplicate them.
			base.ProvideComponentProperties();

			// Start from a clean state.
            base.RemoveAllInputsOutputsAndCustomProperties();
            ComponentMetaData.RuntimeConnectionCollection.RemoveAll();
  
			// Add input
            IDTSInput100 input = ComponentMetaData.InputCollection.New();
            input.Name = "Input";
			// Marks the input as having side effects, so the pipeline keeps this component even
			// though it has no outputs.
			input.HasSideEffects = true;

			// Add connection
            IDTSRuntimeConnection100 conn = ComponentMetaData.RuntimeConnectionCollection.New();
			conn.Name = "AseConnection";
			conn.Description = "ADO.NET Connection to ASE";
		        	        
			// Add custom property
            IDTSCustomProperty100 tableNameProp = ComponentMetaData.CustomPropertyCollection.New();
			tableNameProp.Name = "TableName";
			tableNameProp.Description = "Destination table";
			tableNameProp.Value = string.Empty;

            DtsPipelineComponentAttribute dpca = (DtsPipelineComponentAttribute)Attribute.GetCustomAttribute(GetType(), typeof(DtsPipelineComponentAttribute), false);
            ComponentMetaData.Version = dpca.CurrentVersion;	        	        
		}
	
		/// <summary>
		/// Resolves the component's first runtime connection to an ADO.NET connection manager. It
		/// reports an error and returns without opening anything when the manager is of another
		/// kind.
		/// </summary>
		public override void AcquireConnections(object transaction)
		{
			//Get ADO.NET connection.
            ConnectionManager cm = DtsConvert.GetWrapper(ComponentMetaData.RuntimeConnectionCollection[0].ConnectionManager);
            ConnectionManagerAdoNet adoNetCm = cm.InnerObject as ConnectionManagerAdoNet;
 			
			if (adoNetCm == null)
            {
                bool cancel;
                ComponentMetaData.FireError(0, ComponentMetaData.Name, "The ConnectionManager " + cm.Name + " is not an ADO.NET connection.", string.Empty, 0, out cancel);
                return;
            }
			
			// Casts the acquired connection to AseConnection and opens it here, so ProcessInput
			// can use it directly.
			_sybConn = adoNetCm.AcquireConnection(transaction) as AseConnection;
			_sybConn.Open();
		}

        /// <summary>
        /// Only the table name is checked; a blank value makes the component broken.
        /// </summary>
        public override DTSValidationStatus Validate()
		{
			//Check that destination table is there.
			if (ComponentMetaData.CustomPropertyCollection[0].Value.ToString() == string.Empty )
			{
                bool cancel;
                ComponentMetaData.FireError(0, ComponentMetaData.Name, "Destination table name is missing.", string.Empty, 0, out cancel);
                return DTSValidationStatus.VS_ISBROKEN;
			}	 
			
			return DTSValidationStatus.VS_ISVALID;
		}

		//Release connections
		public override void ReleaseConnections()
		{
			// Skips the close when no connection was acquired or it is already closed.
			if (_sybConn != null && _sybConn.State != ConnectionState.Closed)
				_sybConn.Close();
		}
		
		//Init. data table and determine input column types.
		public override void PreExecute()
		{
			//Init. table to copy data to
			_dt = new DataTable(ComponentMetaData.CustomPropertyCollection[0].Value.ToString());

            IDTSInput100 input = ComponentMetaData.InputCollection[0];

			//Init. input columns
			_inputCols = new InputColumn[input.InputColumnCollection.Count];
			int colIdx = 0;			

            foreach (IDTSInputColumn100 col in input.InputColumnCollection)
			{					
				// Pairs each column's type with its index in the pipeline buffer, found by lineage
				// ID, so ProcessInput can read the buffer by index.
				_inputCols[colIdx] = new InputColumn(col.DataType, BufferManager.FindColumnByLineageID(input.Buffer, col.LineageID));

				//Add columns to data table.
				_dt.Columns.Add(col.Name, AseDestination.GetNetDataType(col));
								
				colIdx++;
			}
		}

		//Get input buffer and copy data to server using bulk copy
        public override void ProcessInput(int inputID, PipelineBuffer buffer)
		{
		    //Enumerate buffer and build data table.
			while (buffer.NextRow()) 			
			{  
				// Slot i is filled from _inputCols[i], which works only because PreExecute built
				// both lists in the same order.
				object[] rowValues = new object[_dt.Columns.Count];
				int colIdx = 0;
				//Copy from data buffer
				foreach (InputColumn col in _inputCols)
				{				   					
					rowValues[colIdx] = AseDestination.GetBufferColumnValue(buffer, col);
					colIdx++;					
				}

				_dt.Rows.Add(rowValues);
			}

			//Copy data to server
            using (AseBulkCopy bulkCopy = new AseBulkCopy(_sybConn))
            {
                bulkCopy.DestinationTableName = ComponentMetaData.CustomPropertyCollection[0].Value.ToString();
                try
                {
                    bulkCopy.WriteToServer(_dt);
                }
                catch (Exception e) 
                {
                  // Writes the error to the console and rethrows it, so the pipeline still sees
                  // the failure.
                  Console.WriteLine(e.Message);
                  Console.WriteLine(e.StackTrace);
                  throw;
                }
  
            }
                        
			//Increase row counter
			ComponentMetaData.IncrementPipelinePerfCounter(103u, (uint) _dt.Rows.Count);

			//Reset data table
			_dt.Rows.Clear();			
		}


		
		//Map SSIS trype to .Net type
        private static System.Type GetNetDataType(IDTSInputColumn100 col)
		{
			switch (col.DataType)
			{
				case DataType.DT_BOOL:
					return typeof(bool);
				case DataType.DT_CY:
                case DataType.DT_NUMERIC:
                case DataType.DT_DECIMAL:
					return typeof(decimal);
				case DataType.DT_DBDATE:
                case DataType.DT_DATE:
                case DataType.DT_DBTIMESTAMP:
                case DataType.DT_DBTIMESTAMP2:
					return typeof(DateTime);
                case DataType.DT_DBTIMESTAMPOFFSET:
                    return typeof(DateTimeOffset);
                case DataType.DT_DBTIME:
                case DataType.DT_DBTIME2:
					return typeof(TimeSpan);
				case DataType.DT_GUID:
					return typeof(Guid);
				case DataType.DT_I1:
				case DataType.DT_I2:
					return typeof(short);
				case DataType.DT_I4:
					return typeof(int);
				case DataType.DT_I8:
					return typeof(long);
				case DataType.DT_R4:
					return typeof(float);
				case DataType.DT_R8:
					return typeof(double);
                case DataType.DT_UI1:
                case DataType.DT_UI2:
                case DataType.DT_UI4:
                    return typeof(UInt32);
                case DataType.DT_UI8:
                    return typeof(UInt64);
                case DataType.DT_BYTES:
                case DataType.DT_IMAGE:
                    return typeof(byte[]);
				default:
					return typeof(string);										
			}
		}

		//Get column value
		private static object GetBufferColumnValue(PipelineBuffer buffer, InputColumn inputCol)
		{										
			// A null cell gives 0 for currency, decimal and numeric columns and null for every
			// other type.
			if (buffer.IsNull(inputCol.BufferIdx))			
			{						
				switch (inputCol.ColumnType)
				{
					case DataType.DT_CY:
                    case DataType.DT_DECIMAL:
                    case DataType.DT_NUMERIC:
						return 0;					
					default:
						return null;
				}
			}
					
			switch (inputCol.ColumnType)
			{
				case DataType.DT_BOOL:							
					return buffer.GetBoolean(inputCol.BufferIdx);					
				case DataType.DT_CY:
				case DataType.DT_DECIMAL:
				case DataType.DT_NUMERIC:	
					return buffer.GetDecimal(inputCol.BufferIdx);
				case DataType.DT_DATE:
				case DataType.DT_FILETIME:
                case DataType.DT_DBTIMESTAMP:
                case DataType.DT_DBTIMESTAMP2:
					return buffer.GetDateTime(inputCol.BufferIdx);		
				case DataType.DT_DBDATE:
					return buffer.GetDate(inputCol.BufferIdx);
				case DataType.DT_DBTIME:
                case DataType.DT_DBTIME2:
                    return buffer.GetTime(inputCol.BufferIdx);
                case DataType.DT_DBTIMESTAMPOFFSET:
                    return buffer.GetDateTimeOffset(inputCol.BufferIdx);
                case DataType.DT_R4:					
					return buffer.GetSingle(inputCol.BufferIdx);					
				case DataType.DT_R8:					
					return buffer.GetDouble(inputCol.BufferIdx);					
				case DataType.DT_GUID:					
					return buffer.GetGuid(inputCol.BufferIdx);					
				case DataType.DT_I1:					
					return buffer.GetSByte(inputCol.BufferIdx);					
				case DataType.DT_I2:					
					return buffer.GetInt16(inputCol.BufferIdx);					
				case DataType.DT_I4:				
					return buffer.GetInt32(inputCol.BufferIdx);					
				case DataType.DT_I8:
					return buffer.GetInt64(inputCol.BufferIdx);					
				case DataType.DT_UI1:					
					return buffer.GetByte(inputCol.BufferIdx);					
				case DataType.DT_UI2:					
					return buffer.GetUInt16(inputCol.BufferIdx);					
				case DataType.DT_UI4:					
					return buffer.GetUInt32(inputCol.BufferIdx);
				case DataType.DT_UI8:					
					return buffer.GetUInt64(inputCol.BufferIdx);				
				case DataType.DT_BYTES:
                    return buffer.GetBytes(inputCol.BufferIdx);
                case DataType.DT_IMAGE:
					// Reads the whole blob, from offset 0 for its full length, as a byte array.
					return buffer.GetBlobData(inputCol.BufferIdx, 0, (int) buffer.GetBlobLength(inputCol.BufferIdx));
				case DataType.DT_TEXT:
					// DT_TEXT bytes are decoded with the system's default code page.
					return System.Text.Encoding.Default.GetString(buffer.GetBlobData(inputCol.BufferIdx, 0, (int) buffer.GetBlobLength(inputCol.BufferIdx)));
				case DataType.DT_NTEXT:
					// DT_NTEXT bytes are decoded as UTF-16 little-endian.
					return System.Text.Encoding.Unicode.GetString(buffer.GetBlobData(inputCol.BufferIdx, 0, (int) buffer.GetBlobLength(inputCol.BufferIdx)));								
				case DataType.DT_WSTR:
                case DataType.DT_STR:
					return buffer.GetString(inputCol.BufferIdx);																												
				// Types not listed here produce null.
				default:
					return null;						
			}
						
		}

		//Column class to hold information.
		class InputColumn
		{
			private DataType	_type;
			private int			_bufferIdx;

			public InputColumn(DataType type, int bufferIdx)
			{
				_type = type;
				_bufferIdx = bufferIdx;
			}
			public DataType ColumnType
			{
				get { return _type; }
			}
			public int BufferIdx
			{
				get { return _bufferIdx;}
			}
		}
	}
}
