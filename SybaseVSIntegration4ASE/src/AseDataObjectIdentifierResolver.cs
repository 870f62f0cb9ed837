/*
 * Expands and contracts the object arrays that identify database objects, using the connection's
 * DefaultCatalog and DefaultSchema for the first two positions. QuickExpandIdentifier right-aligns
 * a partial identifier in an array sized by GetIdentifierLength and fills in a missing catalog and
 * schema. QuickContractIdentifier right-aligns a full one and nulls a catalog or schema equal to
 * those defaults, checked through the connection's ObjectItemComparer. GetIdentifierLength is also
 * used by AseDataObjectIdentifierConverter, so both agree on part counts, and the connection comes
 * from SetSite, which must run first.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.OLE.Interop;

namespace Sybase.VSIntegration4.ASE
{
    class AseDataObjectIdentifierResolver : DataObjectIdentifierResolver, IObjectWithSite
    {
        /// <summary>
        /// Connection set by SetSite; it supplies the default catalog and schema and the item
        /// comparer.
        /// </summary>
        private DataConnection _connection;
	    public AseDataObjectIdentifierResolver()
	    {
	    }

        #region IObjectWithSite Members

        void IObjectWithSite.GetSite(ref Guid riid, out IntPtr ppvSite)
        {
            ppvSite = IntPtr.Zero;
            throw new NotImplementedException();
        }

        void IObjectWithSite.SetSite(object pUnkSite)
        {
            _connection = (DataConnection)pUnkSite;
        }

        #endregion

        #region Method Ovverides

        protected override object[] QuickExpandIdentifier(string typeName, object[] partialIdentifier)
        {
            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }
            object[] identifier = null;
            int identifierLength= GetIdentifierLength(typeName);
            if (identifierLength == -1)
            {
                throw new NotSupportedException();
            }
            identifier = new object[identifierLength];
            if (partialIdentifier != null)
            {
                if (partialIdentifier.Length > identifierLength)
                {
                    throw new InvalidOperationException();
                }
                // Right-aligning keeps the name last. Example: Table with {"orders"} gives {null,
                // null, "orders"}, then position 0 takes DefaultCatalog and position 1
                // DefaultSchema. A partial array longer than the type's part count throws
                // InvalidOperationException.
                partialIdentifier.CopyTo(identifier, identifierLength - partialIdentifier.Length);
            }
            // Any non-string entry, including null, is replaced by the default, and this applies
            // to one- and two-part types as well.
            if (identifierLength > 0 && !(identifier[0] is string))
            {
                identifier[0] = (_connection.SourceInformation["DefaultCatalog"] as string);
            }
            if (identifierLength > 1 && !(identifier[1] is string))
            {
                identifier[1] = (_connection.SourceInformation["DefaultSchema"] as string);
            }
            return identifier;

        }

        protected override object[] QuickContractIdentifier(string typeName, object[] fullIdentifier)
        {
            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }
	       // The empty type and User are contracted by the base resolver instead of by the
	       // default-dropping below.
	       if(typeName == "" || typeName == "User")
	       {
		       return base.QuickContractIdentifier(typeName, fullIdentifier);
	       }
            object[] identifier = null;
            int identifierLength = GetIdentifierLength(typeName);
            if (identifierLength == -1)
            {
                throw new NotSupportedException();
            }

            identifier = new object[identifierLength];

            if (fullIdentifier != null)
            {
                fullIdentifier.CopyTo(identifier, identifierLength - fullIdentifier.Length);
            }
            // Example: Table {"sales", "dbo", "orders"} with default catalog sales and schema dbo
            // contracts to {null, null, "orders"}; a part that differs from its default stays.
            if (identifier.Length > 0 && identifier[0] != null)
            {
                string defaultCatalog = _connection.SourceInformation["DefaultCatalog"] as string;
                // The comparer is called with type name "" so it compares the identifier part at
                // the given index as a string.
                if (_connection.ObjectItemComparer.Compare("", identifier, 0, defaultCatalog) == 0)
                {
                    identifier[0] = null;
                }
            }
            if (identifier.Length > 1 && identifier[1] != null)
            {
                string defaultSchema = _connection.SourceInformation["DefaultSchema"] as string;
                if (_connection.ObjectItemComparer.Compare("", identifier, 1, defaultSchema) == 0)
                {
                    identifier[1] = null;
                }
            }
            return identifier;
        }
        #region IdentifierLength

        /// <summary>
        /// Number of identifier parts for each type name: 0 for the empty name and -1 for unknown
        /// names, which callers turn into NotSupportedException. Matching is exact and
        /// case-sensitive, so "table" gives -1.
        /// </summary>
        internal static int GetIdentifierLength(string typeName)
        {
            switch (typeName)
            {
                case "":
                    return 0;
                case "Catalog":
                case "DataType":
                case "User":
                    return 1;
                case "Schema":
                    return 2;
                case "Default":
                case "ProxyTable":
                case "Rule":
                case "StoredProcedure":
                case "Table":
                case "UserDefinedFunction":
                case "UserDefinedType":
                case "View":
                case "WebServicesAsTable":
                    return 3;
                case "CheckConstraint":
                case "Column":
                case "ForeignKey":
                case "Index":
                case "InsteadOfTrigger":
                case "PrimaryKey":
                case "StoredProcedureParameter":
                case "StoredProcedureColumn":
                case "TableForeignKey":
                case "TableUniqueKey":
                case "Trigger":
                case "UniqueConstraint":
                case "UserDefinedFunctionParameter":
                case "ViewColumn":
                    return 4;
                case "TableForeignKeyColumn":
                case "TableUniqueKeyColumn":
                    return 5;
                default:
                    return -1;
            }
        }

        #endregion

        #endregion
    }
}
