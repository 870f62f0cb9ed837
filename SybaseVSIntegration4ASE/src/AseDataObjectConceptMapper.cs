/*
 * Answers type concept queries for tables, views and their columns. It first reduces a
 * user-defined type name to a system type by calling sp_help on the open connection, one level per
 * pass, and then maps that name through DataTypeMapUtil. For any other object type, or an
 * unhandled concept, the values array comes back unchanged.
 */
using System;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.AdoDotNet;
using Sybase.Data.AseClient;

namespace Sybase.VSIntegration4.ASE
{
    internal class AseDataObjectConceptMapper : AdoDotNetObjectConceptMapper
    {
        public override object MapValuesToConcept(String typeName, String conceptName, object[] values)
        {
            if("Table".Equals(typeName) || "Column".Equals(typeName) || "View".Equals(typeName) || "ViewColumn".Equals(typeName))
            {
                // The first value is taken as the column's native type name.
                String type = values[0] as String;

                // Each pass replaces the type with the one sp_help reports for it, until the name
                // is known to StringToAseDbTypeMap.
                while(!IsSystemType(type))
                {
                    // The provider object stays locked for the query, and the finally block
                    // releases it even when an exception is thrown.
                    AseConnection managedCon = Connection.GetLockedProviderObject() as AseConnection;

                    try
                    {
                        if(Connection.State != DataConnectionState.Open)
                            Connection.Open();

                        AseCommand cmd = managedCon.CreateCommand();
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        cmd.CommandText = "sp_help";
                        System.Data.Common.DbParameter objName = cmd.CreateParameter();
                        objName.ParameterName = "@objname";
                        // A null type name is sent as DBNull.
                        objName.Value = (object)type ?? DBNull.Value;
                        cmd.Parameters.Add(objName);
                        AseDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.Default);
                        String user_type = "";
                        // Only the second column of the last row is kept. With no rows, user_type
                        // stays "".
                        while(dr.Read())
                        {
                            user_type = dr.GetString(1);
                        }
                        dr.Close();
                        // A type that resolves to itself would repeat this loop forever, so it
                        // throws instead.
                        if(user_type.Equals(type, StringComparison.InvariantCultureIgnoreCase))
                            throw new Exception();

                        type = user_type;
                    }
                    finally
                    {
                        Connection.UnlockProviderObject();
                    }
                }

                if ("ProviderDataType".Equals(conceptName))
                {
                    // Of the three concepts, only ProviderDataType fails, with
                    // NotImplementedException, when no mapping exists.
                    AseDbType aseDbType = DataTypeMapUtil.GetProviderDataType(type);
                    if (aseDbType != AseDbType.None)
                    {
                        return aseDbType;
                    }
                    else
                    {
                        throw new NotImplementedException();
                    }

                }
                else if ("ProviderDbType".Equals(conceptName))
                {
                    return DataTypeMapUtil.GetDbTypeFromNativeType(type);
                }
                else if ("FrameworkDataType".Equals(conceptName))
                {
                    return DataTypeMapUtil.GetFrameworkTypeFromNativeType(type);
                }
            }
            // This is also reached when the type matches but the concept name is none of the
            // three.
            return values;
        }

        /// <summary>
        /// A name counts as a system type when it maps to any AseDbType other than None.
        /// </summary>
        private bool IsSystemType(string type)
        {
            if (StringToAseDbTypeMap.GetAseDbTypeFromString(type) != AseDbType.None)
            {
                return true;
            }
            return false;
        }
    }
}
