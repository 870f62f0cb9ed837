/*
 * Maps ASE native type names to provider, .NET and DbType types. StringToAseDbTypeMap looks a name
 * up in a fixed table to get an AseDbType, GetFrameworkTypeFromNativeType turns that into a .NET
 * Type, and GetDbTypeFromNativeType turns the Type into a DbType through a pair table. Names not
 * in the table become AseDbType.Undefined and end up as string and DbType.String.
 */
using System;
using System.Data;
using Sybase.Data.AseClient;

namespace Sybase.VSIntegration4.ASE
{
    internal class DataTypeMapUtil
    {
        #region Get ProviderDataType

        /// <summary>
        /// Returns AseDbType.Undefined for names the table does not hold, including case variants
        /// such as INT.
        /// </summary>
        public static AseDbType GetProviderDataType(string nativeType)
        {

            return StringToAseDbTypeMap.GetAseDbTypeFromString(nativeType);
        }

        #endregion

        #region GetDbType

        /// <summary>
        /// Example: money gives AseDbType.Money, then Decimal, then DbType.Decimal; unsigned int
        /// gives UnsignedInt, UInt32, DbType.UInt32; an unknown name gives Undefined, String,
        /// DbType.String.
        /// </summary>
        public static DbType GetDbTypeFromNativeType(string nativeType)
        {

            // The Type is not null here, because every branch of GetFrameworkTypeFromNativeType
            // returns a Type.
            Type frameworkDataType = GetFrameworkTypeFromNativeType(nativeType);

            // Alternating Type and DbType entries: each even index holds a .NET type and the next
            // index its DbType. The array is rebuilt on each call.
            object[] typeMapArr = new object[]{
				typeof(bool),
				DbType.Boolean,
				typeof(Byte),
				DbType.Byte,
				typeof(Int16),
				DbType.Int16,
				typeof(Int32),
				DbType.Int32,
				typeof(Int64),
				DbType.Int64,
				typeof(UInt16),
				DbType.UInt16,
				typeof(UInt32),
				DbType.UInt32,
				typeof(UInt64),
				DbType.UInt64,
				typeof(Single),
				DbType.Single,
				typeof(Double),
				DbType.Double,
				typeof(Decimal),
				DbType.Decimal,
				typeof(DateTime),
				DbType.DateTime,
				typeof(TimeSpan),
				DbType.Time,
				typeof(Guid),
				DbType.Guid,
				typeof(byte[]),
				DbType.Binary,
				typeof(string),
				DbType.String
			};

            // Steps by two over the pairs and returns the first whose Type equals the framework
            // type; DbType.Object is the result when none does.
            for (int i = 0; i < typeMapArr.Length; i += 2)
                if (frameworkDataType.Equals(typeMapArr[i]))
                    return (DbType)(typeMapArr[i + 1]);
            return DbType.Object;

        }
        #endregion

        #region Use AseDbType to get .NET type.

        /// <summary>
        /// Several ASE types share a .NET type: money, smallmoney, numeric and decimal all give
        /// Decimal, date, datetime, smalldatetime and timestamp give DateTime, and time gives
        /// TimeSpan.
        /// </summary>
        public static Type GetFrameworkTypeFromNativeType(string nativeType)
        {
            AseDbType aseType = StringToAseDbTypeMap.GetAseDbTypeFromString(nativeType);

            switch (aseType)
            {
                case AseDbType.UnsignedBigInt:
                    return typeof(System.UInt64);
                case AseDbType.UnsignedInt:
                    return typeof(System.UInt32);
                case AseDbType.UnsignedSmallInt:
                    return typeof(System.UInt16);
                case AseDbType.NVarChar:
                case AseDbType.NChar:
                    return typeof(System.String);
                case AseDbType.TimeStamp:
                case AseDbType.SmallDateTime:
                    return typeof(System.DateTime);
                case AseDbType.Money:
                case AseDbType.SmallMoney:
                    return typeof(System.Decimal);

                case AseDbType.Numeric:
                case AseDbType.Decimal:
				    return typeof(System.Decimal);

                case AseDbType.DateTime:
                case AseDbType.Date:
                    return typeof(System.DateTime);
                case AseDbType.Time:
                    return typeof(System.TimeSpan);
                case AseDbType.TinyInt:
                    return typeof(System.Byte);
                case AseDbType.Bit:
                    return typeof(System.Boolean);
				case AseDbType.BigInt:
					return typeof(System.Int64);
				
                case AseDbType.Image:
				case AseDbType.Binary:
				case AseDbType.VarBinary:
                    return typeof(byte[]);

                // Undefined is grouped with the character types, so any unrecognised name is
                // treated as a string.
                case AseDbType.Undefined:
                case AseDbType.Char:
                case AseDbType.UniChar:
                case AseDbType.UniVarChar:
                case AseDbType.UniText:
                case AseDbType.Text:
                case AseDbType.VarChar:
                case AseDbType.LongVarChar:
                case AseDbType.WChar:
                case AseDbType.WVarChar:
                    return typeof(String);
                case AseDbType.Integer:
                    return typeof(System.Int32);
                case AseDbType.SmallInt:
                    return typeof(System.Int16);
                case AseDbType.Real:
                    return typeof(System.Single);
                case AseDbType.Float:
                    return typeof(double);
                // Covers AseDbType values not listed above; GetDbTypeFromNativeType maps the
                // resulting Object type to DbType.Object.
                default:
                    return typeof(System.Object);
            }

        }
        #endregion
    }

    #region StringToAse map util

    /// <summary>
    /// One row of the name table: an ASE type name and the AseDbType it maps to.
    /// </summary>
    internal struct StringToAseDbTypeMap
    {
        public string sqlTypeName;
        public AseDbType aseType;

        public StringToAseDbTypeMap(AseDbType aseType, string sqlTypeName)
        {
            this.sqlTypeName = sqlTypeName;
            this.aseType = aseType;
        }

        /// <summary>
        /// Linear search over String2AseDbTypeMap with ordinal, case-sensitive equality, returning
        /// the first row whose name matches; a null name matches no row and gives Undefined.
        /// </summary>
        internal static AseDbType GetAseDbTypeFromString(string sqlName)
        {
            foreach (StringToAseDbTypeMap type in String2AseDbTypeMap)
            {
                if (type.sqlTypeName == sqlName)
                {
                    return type.aseType;
                }
            }

            // Default naive conversion.
            return AseDbType.Undefined;
        }

        /// <summary>
        /// Each name appears once, so row order does not change results. Aliases map to the same
        /// AseDbType: ubigint and unsigned bigint to UnsignedBigInt, sysname and longsysname to
        /// VarChar, and bigdatetime to DateTime. A row with an AseDbType not handled in
        /// GetFrameworkTypeFromNativeType would fall to its default and give Object.
        /// </summary>
        private static StringToAseDbTypeMap[] String2AseDbTypeMap = new StringToAseDbTypeMap[]{
										  new StringToAseDbTypeMap(AseDbType.DateTime			, "bigdatetime"),
										  new StringToAseDbTypeMap(AseDbType.BigInt			, "bigint"),
										  new StringToAseDbTypeMap(AseDbType.Binary				, "binary"),
										  new StringToAseDbTypeMap(AseDbType.Bit				, "bit"),
										  new StringToAseDbTypeMap(AseDbType.Char				, "char"),
										  new StringToAseDbTypeMap(AseDbType.Date				, "date"),
										  new StringToAseDbTypeMap(AseDbType.DateTime			, "datetime"),
										  new StringToAseDbTypeMap(AseDbType.Decimal			, "decimal"),
										  new StringToAseDbTypeMap(AseDbType.Float				, "float"),
										  new StringToAseDbTypeMap(AseDbType.Image				, "image"),
										  new StringToAseDbTypeMap(AseDbType.Integer			, "int"),
										  new StringToAseDbTypeMap(AseDbType.Money				, "money"),
										  new StringToAseDbTypeMap(AseDbType.NChar				, "nchar"),
										  new StringToAseDbTypeMap(AseDbType.Numeric			, "numeric"),
										  new StringToAseDbTypeMap(AseDbType.NVarChar			, "nvarchar"),
										  new StringToAseDbTypeMap(AseDbType.Real				, "real"),
										  new StringToAseDbTypeMap(AseDbType.SmallDateTime		, "smalldatetime"),
										  new StringToAseDbTypeMap(AseDbType.SmallInt			, "smallint"),
										  new StringToAseDbTypeMap(AseDbType.SmallMoney			, "smallmoney"),
                                          new StringToAseDbTypeMap(AseDbType.LongVarChar		, "longvarchar"),
										  new StringToAseDbTypeMap(AseDbType.Text				, "text"),
										  new StringToAseDbTypeMap(AseDbType.Time				, "time"),
										  new StringToAseDbTypeMap(AseDbType.TimeStamp			, "timestamp"),
										  new StringToAseDbTypeMap(AseDbType.TinyInt			, "tinyint"),
										  new StringToAseDbTypeMap(AseDbType.WChar				, "wchar"),
										  new StringToAseDbTypeMap(AseDbType.UniChar			, "unichar"),
										  new StringToAseDbTypeMap(AseDbType.UniText			, "unitext"),
										  new StringToAseDbTypeMap(AseDbType.WVarChar			, "wvarchar"),
										  new StringToAseDbTypeMap(AseDbType.UniVarChar			, "univarchar"),
										  new StringToAseDbTypeMap(AseDbType.UnsignedBigInt		, "ubigint"),
										  new StringToAseDbTypeMap(AseDbType.UnsignedBigInt		, "unsigned bigint"),
										  new StringToAseDbTypeMap(AseDbType.UnsignedInt		, "uint"),
										  new StringToAseDbTypeMap(AseDbType.UnsignedInt		, "unsigned int"),
										  new StringToAseDbTypeMap(AseDbType.UnsignedSmallInt	, "usmallint"),
										  new StringToAseDbTypeMap(AseDbType.UnsignedSmallInt	, "unsigned smallint"),
										  new StringToAseDbTypeMap(AseDbType.VarBinary			, "varbinary"),
										  new StringToAseDbTypeMap(AseDbType.VarChar			, "varchar"),
										  new StringToAseDbTypeMap(AseDbType.VarChar			, "sysname"),
										  new StringToAseDbTypeMap(AseDbType.VarChar			, "longsysname")
										  };

    }
    #endregion
}
