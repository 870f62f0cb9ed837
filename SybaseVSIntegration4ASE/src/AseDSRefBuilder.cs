/*
 * For Table, Column, View and ViewColumn objects, appends nothing to the data source reference
 * when the first identifier part differs from the connection's DefaultCatalog, ignoring case under
 * the current culture; all other cases go to the base builder.
 */
using System;
using Microsoft.VisualStudio.Data;

namespace Sybase.VSIntegration4.ASE
{
    class AseDSRefBuilder : DSRefBuilder
    {
        public override void AppendToDSRef(object dsRef, string typeName, object[] identifier, object[] parameters)
        {
            if (typeName.Equals("Table") || typeName.Equals("Column") || typeName.Equals("View") || typeName.Equals("ViewColumn"))
            {
                string defaultCatalog = Connection.SourceInformation["DefaultCatalog"] as string;
                if (!defaultCatalog.Equals((string)identifier[0], StringComparison.CurrentCultureIgnoreCase))
                {
                    return;
                }
            }
            base.AppendToDSRef(dsRef, typeName, identifier, parameters);
        }

    }
}
