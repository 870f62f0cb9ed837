/*
 * Adds a DefaultSchema property whose value is the current user name, fetched by opening the
 * connection if needed and running a scalar query.
 */
using System;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.OLE.Interop;
using System.Data.Common;

namespace Sybase.VSIntegration4.ASE
{
    class AseDataSourceInformation : DataSourceInformation
    {
	    public AseDataSourceInformation()
	    {
		    AddProperty("DefaultSchema");
	    }

	   protected override object RetrieveValue(string propertyName)
	   {
		   if (propertyName.Equals("DefaultSchema", StringComparison.InvariantCultureIgnoreCase))
		   {
			   if (Connection.State != DataConnectionState.Open)
			   {
				   Connection.Open();
			   }
			   DbConnection dbConnection = ConnectionSupport.ProviderObject as DbConnection;
			   if (dbConnection != null)
			   {
				   DbCommand dbCommand = dbConnection.CreateCommand();
				   try
				   {
					   dbCommand.CommandText = "SELECT [Schema] = user";
					   // A non-string result returns null; a failed query is swallowed and, like a
					   // provider object that is not a DbConnection, falls back to the base
					   // lookup.
					   return dbCommand.ExecuteScalar() as string;
				   }
				   catch (Exception)
				   {
				   }
				   finally
				   {
					   dbCommand.Dispose();
				   }
			   }
		   }
		   return base.RetrieveValue(propertyName);
	   }
    }
}
