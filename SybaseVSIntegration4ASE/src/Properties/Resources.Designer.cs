namespace Sybase.VSIntegration4.ASE.Properties {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute (global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Sybase.VSIntegration4.ASE.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute (global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Category_Advanced {
            get {
                return ResourceManager.GetString("Category_Advanced", resourceCulture);
            }
        }
        
        internal static string Category_Base {
            get {
                return ResourceManager.GetString("Category_Base", resourceCulture);
            }
        }
        
        internal static string Category_DataType {
            get {
                return ResourceManager.GetString("Category_DataType", resourceCulture);
            }
        }
        
        internal static string Category_Identifier {
            get {
                return ResourceManager.GetString("Category_Identifier", resourceCulture);
            }
        }
        
        internal static string Category_Statistic {
            get {
                return ResourceManager.GetString("Category_Statistic", resourceCulture);
            }
        }
        
        internal static string DataView_Default {
            get {
                return ResourceManager.GetString("DataView_Default", resourceCulture);
            }
        }

        internal static string DataView_Schema {
            get {
                return ResourceManager.GetString("DataView_Schema", resourceCulture);
            }
        }
        
        internal static string Description_BaseType {
            get {
                return ResourceManager.GetString("Description_BaseType", resourceCulture);
            }
        }
        
        internal static string Description_Catalog {
            get {
                return ResourceManager.GetString("Description_Catalog", resourceCulture);
            }
        }
        
        internal static string Description_CheckOption {
            get {
                return ResourceManager.GetString("Description_CheckOption", resourceCulture);
            }
        }
        
        internal static string Description_ConstraintColumn {
            get {
                return ResourceManager.GetString("Description_ConstraintColumn", resourceCulture);
            }
        }
        
        internal static string Description_ConstraintType {
            get {
                return ResourceManager.GetString("Description_ConstraintType", resourceCulture);
            }
        }
        
        internal static string Description_CreateDate {
            get {
                return ResourceManager.GetString("Description_CreateDate", resourceCulture);
            }
        }
        
        internal static string Description_Default {
            get {
                return ResourceManager.GetString("Description_Default", resourceCulture);
            }
        }
        
        internal static string Description_DumpDate {
            get {
                return ResourceManager.GetString("Description_DumpDate", resourceCulture);
            }
        }
        
        internal static string Description_Function {
            get {
                return ResourceManager.GetString("Description_Function", resourceCulture);
            }
        }
        
        internal static string Description_IsOutput {
            get {
                return ResourceManager.GetString("Description_IsOutput", resourceCulture);
            }
        }
        
        internal static string Description_IsUpdatable {
            get {
                return ResourceManager.GetString("Description_IsUpdatable", resourceCulture);
            }
        }
        
        internal static string Description_Length {
            get {
                return ResourceManager.GetString("Description_Length", resourceCulture);
            }
        }
        
        internal static string Description_Method {
            get {
                return ResourceManager.GetString("Description_Method", resourceCulture);
            }
        }
        
        internal static string Description_Name {
            get {
                return ResourceManager.GetString("Description_Name", resourceCulture);
            }
        }
        
        internal static string Description_Nullable {
            get {
                return ResourceManager.GetString("Description_Nullable", resourceCulture);
            }
        }
        
        internal static string Description_Ordinal {
            get {
                return ResourceManager.GetString("Description_Ordinal", resourceCulture);
            }
        }
        
        internal static string Description_Precision {
            get {
                return ResourceManager.GetString("Description_Precision", resourceCulture);
            }
        }
        
        internal static string Description_ProviderType {
            get {
                return ResourceManager.GetString("Description_ProviderType", resourceCulture);
            }
        }
        
        internal static string Description_ReferencedTableCatalog {
            get {
                return ResourceManager.GetString("Description_ReferencedTableCatalog", resourceCulture);
            }
        }
        
        internal static string Description_ReferencedTableColumns {
            get {
                return ResourceManager.GetString("Description_ReferencedTableColumns", resourceCulture);
            }
        }
        
        internal static string Description_ReferencedTableName {
            get {
                return ResourceManager.GetString("Description_ReferencedTableName", resourceCulture);
            }
        }
        
        internal static string Description_ReferencedTableSchema {
            get {
                return ResourceManager.GetString("Description_ReferencedTableSchema", resourceCulture);
            }
        }
        
        internal static string Description_ReferredColumns {
            get {
                return ResourceManager.GetString("Description_ReferredColumns", resourceCulture);
            }
        }
        
        internal static string Description_Scale {
            get {
                return ResourceManager.GetString("Description_Scale", resourceCulture);
            }
        }
        
        internal static string Description_Schema {
            get {
                return ResourceManager.GetString("Description_Schema", resourceCulture);
            }
        }
        
        internal static string Description_StoredProcedure {
            get {
                return ResourceManager.GetString("Description_StoredProcedure", resourceCulture);
            }
        }
        
        internal static string Description_SystemType {
            get {
                return ResourceManager.GetString("Description_SystemType", resourceCulture);
            }
        }
        
        internal static string Description_Table {
            get {
                return ResourceManager.GetString("Description_Table", resourceCulture);
            }
        }
        
        internal static string Description_Timeout {
            get {
                return ResourceManager.GetString("Description_Timeout", resourceCulture);
            }
        }
        
        internal static string Description_Type {
            get {
                return ResourceManager.GetString("Description_Type", resourceCulture);
            }
        }
        
        internal static string Description_UpdateDate {
            get {
                return ResourceManager.GetString("Description_UpdateDate", resourceCulture);
            }
        }
        
        internal static string Description_UserDefinedFunction {
            get {
                return ResourceManager.GetString("Description_UserDefinedFunction", resourceCulture);
            }
        }
        
        internal static string Description_View {
            get {
                return ResourceManager.GetString("Description_View", resourceCulture);
            }
        }
        
        internal static string Description_WsdlURI {
            get {
                return ResourceManager.GetString("Description_WsdlURI", resourceCulture);
            }
        }
        
        internal static string Node_Catalogs {
            get {
                return ResourceManager.GetString("Node_Catalogs", resourceCulture);
            }
        }
        
        internal static string Node_CheckConstraints {
            get {
                return ResourceManager.GetString("Node_CheckConstraints", resourceCulture);
            }
        }
        
        internal static string Node_Columns {
            get {
                return ResourceManager.GetString("Node_Columns", resourceCulture);
            }
        }
        
        internal static string Node_DataTypes {
            get {
                return ResourceManager.GetString("Node_DataTypes", resourceCulture);
            }
        }
        
        internal static string Node_Defaults {
            get {
                return ResourceManager.GetString("Node_Defaults", resourceCulture);
            }
        }
        
        internal static string Node_ForeignKeys {
            get {
                return ResourceManager.GetString("Node_ForeignKeys", resourceCulture);
            }
        }
        
        internal static string Node_Functions {
            get {
                return ResourceManager.GetString("Node_Functions", resourceCulture);
            }
        }
        
        internal static string Node_Indexes {
            get {
                return ResourceManager.GetString("Node_Indexes", resourceCulture);
            }
        }
        
        internal static string Node_InsteadOfTriggers {
            get {
                return ResourceManager.GetString("Node_InsteadOfTriggers", resourceCulture);
            }
        }
        
        internal static string Node_PrimaryKey {
            get {
                return ResourceManager.GetString("Node_PrimaryKey", resourceCulture);
            }
        }
        
        internal static string Node_ProxyTables {
            get {
                return ResourceManager.GetString("Node_ProxyTables", resourceCulture);
            }
        }
        
        internal static string Node_Rules {
            get {
                return ResourceManager.GetString("Node_Rules", resourceCulture);
            }
        }
        
        internal static string Node_StoredProcedureColumns {
            get {
                return ResourceManager.GetString("Node_StoredProcedureColumns", resourceCulture);
            }
        }
        
        internal static string Node_StoredProcedureParameters {
            get {
                return ResourceManager.GetString("Node_StoredProcedureParameters", resourceCulture);
            }
        }
        
        internal static string Node_StoredProcedures {
            get {
                return ResourceManager.GetString("Node_StoredProcedures", resourceCulture);
            }
        }
        
        internal static string Node_Tables {
            get {
                return ResourceManager.GetString("Node_Tables", resourceCulture);
            }
        }
        
        internal static string Node_Triggers {
            get {
                return ResourceManager.GetString("Node_Triggers", resourceCulture);
            }
        }
        
        internal static string Node_UniqueConstraints {
            get {
                return ResourceManager.GetString("Node_UniqueConstraints", resourceCulture);
            }
        }
        
        internal static string Node_UserDefinedFunctionParameters {
            get {
                return ResourceManager.GetString("Node_UserDefinedFunctionParameters", resourceCulture);
            }
        }

        internal static string Node_UserDefinedFunctions {
            get {
                return ResourceManager.GetString("Node_UserDefinedFunctions", resourceCulture);
            }
        }
        
        internal static string Node_UserDefinedTypes {
            get {
                return ResourceManager.GetString("Node_UserDefinedTypes", resourceCulture);
            }
        }
        
        internal static string Node_Users {
            get {
                return ResourceManager.GetString("Node_Users", resourceCulture);
            }
        }
        
        internal static string Node_Views {
            get {
                return ResourceManager.GetString("Node_Views", resourceCulture);
            }
        }
        
        internal static string Node_WebServicesAsTables {
            get {
                return ResourceManager.GetString("Node_WebServicesAsTables", resourceCulture);
            }
        }
        
        internal static string ParameterType_IN {
            get {
                return ResourceManager.GetString("ParameterType_IN", resourceCulture);
            }
        }
        
        internal static string ParameterType_OUT {
            get {
                return ResourceManager.GetString("ParameterType_OUT", resourceCulture);
            }
        }
        
        internal static string ParameterType_RET {
            get {
                return ResourceManager.GetString("ParameterType_RET", resourceCulture);
            }
        }
        
        internal static string Property_BaseType {
            get {
                return ResourceManager.GetString("Property_BaseType", resourceCulture);
            }
        }
        
        internal static string Property_Catalog {
            get {
                return ResourceManager.GetString("Property_Catalog", resourceCulture);
            }
        }
        
        internal static string Property_CheckOption {
            get {
                return ResourceManager.GetString("Property_CheckOption", resourceCulture);
            }
        }
        
        internal static string Property_ConstraintColumn {
            get {
                return ResourceManager.GetString("Property_ConstraintColumn", resourceCulture);
            }
        }
        
        internal static string Property_ConstraintType {
            get {
                return ResourceManager.GetString("Property_ConstraintType", resourceCulture);
            }
        }
        
        internal static string Property_CreateDate {
            get {
                return ResourceManager.GetString("Property_CreateDate", resourceCulture);
            }
        }
        
        internal static string Property_Default {
            get {
                return ResourceManager.GetString("Property_Default", resourceCulture);
            }
        }
        
        internal static string Property_DumpDate {
            get {
                return ResourceManager.GetString("Property_DumpDate", resourceCulture);
            }
        }
        
        internal static string Property_Function {
            get {
                return ResourceManager.GetString("Property_Function", resourceCulture);
            }
        }
        
        internal static string Property_IsOutput {
            get {
                return ResourceManager.GetString("Property_IsOutput", resourceCulture);
            }
        }
        
        internal static string Property_IsUpdatable {
            get {
                return ResourceManager.GetString("Property_IsUpdatable", resourceCulture);
            }
        }
        
        internal static string Property_Length {
            get {
                return ResourceManager.GetString("Property_Length", resourceCulture);
            }
        }
        
        internal static string Property_Method {
            get {
                return ResourceManager.GetString("Property_Method", resourceCulture);
            }
        }
        
        internal static string Property_Name {
            get {
                return ResourceManager.GetString("Property_Name", resourceCulture);
            }
        }
        
        internal static string Property_Nullable {
            get {
                return ResourceManager.GetString("Property_Nullable", resourceCulture);
            }
        }
        
        internal static string Property_Ordinal {
            get {
                return ResourceManager.GetString("Property_Ordinal", resourceCulture);
            }
        }
        
        internal static string Property_Precision {
            get {
                return ResourceManager.GetString("Property_Precision", resourceCulture);
            }
        }
        
        internal static string Property_ProviderType {
            get {
                return ResourceManager.GetString("Property_ProviderType", resourceCulture);
            }
        }
        
        internal static string Property_ReferencedTableCatalog {
            get {
                return ResourceManager.GetString("Property_ReferencedTableCatalog", resourceCulture);
            }
        }
        
        internal static string Property_ReferencedTableColumns {
            get {
                return ResourceManager.GetString("Property_ReferencedTableColumns", resourceCulture);
            }
        }
        

        internal static string Property_ReferencedTableName {
            get {
                return ResourceManager.GetString("Property_ReferencedTableName", resourceCulture);
            }
        }
        
        internal static string Property_ReferencedTableSchema {
            get {
                return ResourceManager.GetString("Property_ReferencedTableSchema", resourceCulture);
            }
        }
        
        internal static string Property_ReferredColumns {
            get {
                return ResourceManager.GetString("Property_ReferredColumns", resourceCulture);
            }
        }
        
        internal static string Property_Scale {
            get {
                return ResourceManager.GetString("Property_Scale", resourceCulture);
            }
        }
        
        internal static string Property_Schema {
            get {
                return ResourceManager.GetString("Property_Schema", resourceCulture);
            }
        }
        
        internal static string Property_StoredProcedure {
            get {
                return ResourceManager.GetString("Property_StoredProcedure", resourceCulture);
            }
        }
        
        internal static string Property_SystemType {
            get {
                return ResourceManager.GetString("Property_SystemType", resourceCulture);
            }
        }
        
        internal static string Property_Table {
            get {
                return ResourceManager.GetString("Property_Table", resourceCulture);
            }
        }
        
        internal static string Property_Timeout {
            get {
                return ResourceManager.GetString("Property_Timeout", resourceCulture);
            }
        }
        
        internal static string Property_Type {
            get {
                return ResourceManager.GetString("Property_Type", resourceCulture);
            }
        }
        
        internal static string Property_UpdateDate {
            get {
                return ResourceManager.GetString("Property_UpdateDate", resourceCulture);
            }
        }
        
        internal static string Property_UserDefinedFunction {
            get {
                return ResourceManager.GetString("Property_UserDefinedFunction", resourceCulture);
            }
        }
        
        internal static string Property_View {
            get {
                return ResourceManager.GetString("Property_View", resourceCulture);
            }
        }
        
        internal static string Property_WsdlURI {
            get {
                return ResourceManager.GetString("Property_WsdlURI", resourceCulture);
            }
        }

        internal static string Provider_Description {
            get {
                return ResourceManager.GetString("Provider_Description", resourceCulture);
            }
        }
        
        internal static string Provider_DisplayName {
            get {
                return ResourceManager.GetString("Provider_DisplayName", resourceCulture);
            }
        }
        
        internal static string Provider_ShortDisplayName {
            get {
                return ResourceManager.GetString("Provider_ShortDisplayName", resourceCulture);
            }
        }
        
        internal static string Type_Catalog {
            get {
                return ResourceManager.GetString("Type_Catalog", resourceCulture);
            }
        }
        
        internal static string Type_CheckConstraint {
            get {
                return ResourceManager.GetString("Type_CheckConstraint", resourceCulture);
            }
        }

        internal static string Type_Column {
            get {
                return ResourceManager.GetString("Type_Column", resourceCulture);
            }
        }
        
        internal static string Type_DataType {
            get {
                return ResourceManager.GetString("Type_DataType", resourceCulture);
            }
        }
        
        internal static string Type_Default {
            get {
                return ResourceManager.GetString("Type_Default", resourceCulture);
            }
        }
        
        internal static string Type_ForeignKey {
            get {
                return ResourceManager.GetString("Type_ForeignKey", resourceCulture);
            }
        }
        
        internal static string Type_Function {
            get {
                return ResourceManager.GetString("Type_Function", resourceCulture);
            }
        }
        
        internal static string Type_FunctionColumn {
            get {
                return ResourceManager.GetString("Type_FunctionColumn", resourceCulture);
            }
        }
        
        internal static string Type_FunctionParameter {
            get {
                return ResourceManager.GetString("Type_FunctionParameter", resourceCulture);
            }
        }
        
        internal static string Type_Index {
            get {
                return ResourceManager.GetString("Type_Index", resourceCulture);
            }
        }
        
        internal static string Type_InsteadOfTrigger {
            get {
                return ResourceManager.GetString("Type_InsteadOfTrigger", resourceCulture);
            }
        }
        
        internal static string Type_PrimaryKey {
            get {
                return ResourceManager.GetString("Type_PrimaryKey", resourceCulture);
            }
        }
        
        internal static string Type_ProxyTable {
            get {
                return ResourceManager.GetString("Type_ProxyTable", resourceCulture);
            }
        }
        
        internal static string Type_Rule {
            get {
                return ResourceManager.GetString("Type_Rule", resourceCulture);
            }
        }
        
        internal static string Type_Schema {
            get {
                return ResourceManager.GetString("Type_Schema", resourceCulture);
            }
        }
        
        internal static string Type_StoredProcedure {
            get {
                return ResourceManager.GetString("Type_StoredProcedure", resourceCulture);
            }
        }
        
        internal static string Type_StoredProcedureColumn {
            get {
                return ResourceManager.GetString("Type_StoredProcedureColumn", resourceCulture);
            }
        }
        
        internal static string Type_StoredProcedureParameter {
            get {
                return ResourceManager.GetString("Type_StoredProcedureParameter", resourceCulture);
            }
        }
        
        internal static string Type_Table {
            get {
                return ResourceManager.GetString("Type_Table", resourceCulture);
            }
        }
        
        internal static string Type_Trigger {
            get {
                return ResourceManager.GetString("Type_Trigger", resourceCulture);
            }
        }
        
        internal static string Type_UniqueConstraint {
            get {
                return ResourceManager.GetString("Type_UniqueConstraint", resourceCulture);
            }
        }
        
        internal static string Type_User {
            get {
                return ResourceManager.GetString("Type_User", resourceCulture);
            }
        }
        
        internal static string Type_UserDefinedFunction {
            get {
                return ResourceManager.GetString("Type_UserDefinedFunction", resourceCulture);
            }
        }
        
        internal static string Type_UserDefinedFunctionParameter {
            get {
                return ResourceManager.GetString("Type_UserDefinedFunctionParameter", resourceCulture);
            }
        }
        
        internal static string Type_UserDefinedType {
            get {
                return ResourceManager.GetString("Type_UserDefinedType", resourceCulture);
            }
        }
        
        internal static string Type_View {
            get {
                return ResourceManager.GetString("Type_View", resourceCulture);
            }
        }
        
        internal static string Type_ViewColumn {
            get {
                return ResourceManager.GetString("Type_ViewColumn", resourceCulture);
            }
        }
        
        internal static string Type_WebServicesAsTable {
            get {
                return ResourceManager.GetString("Type_WebServicesAsTable", resourceCulture);
            }
        }
        
        internal static string Value_AggregateFunction {
            get {
                return ResourceManager.GetString("Value_AggregateFunction", resourceCulture);
            }
        }
        
        internal static string Value_BigInt {
            get {
                return ResourceManager.GetString("Value_BigInt", resourceCulture);
            }
        }

        internal static string Value_Binary {
            get {
                return ResourceManager.GetString("Value_Binary", resourceCulture);
            }
        }
        
        internal static string Value_Bit {
            get {
                return ResourceManager.GetString("Value_Bit", resourceCulture);
            }
        }
        
        internal static string Value_Char {
            get {
                return ResourceManager.GetString("Value_Char", resourceCulture);
            }
        }
        
        internal static string Value_ColumnConstraint {
            get {
                return ResourceManager.GetString("Value_ColumnConstraint", resourceCulture);
            }
        }
        
        internal static string Value_DateTime {
            get {
                return ResourceManager.GetString("Value_DateTime", resourceCulture);
            }
        }
        
        internal static string Value_Float {
            get {
                return ResourceManager.GetString("Value_Float", resourceCulture);
            }
        }
        
        internal static string Value_Image {
            get {
                return ResourceManager.GetString("Value_Image", resourceCulture);
            }
        }
        
        internal static string Value_InlineTableValuedFunction {
            get {
                return ResourceManager.GetString("Value_InlineTableValuedFunction", resourceCulture);
            }
        }
        
        internal static string Value_Int {
            get {
                return ResourceManager.GetString("Value_Int", resourceCulture);
            }
        }
        
        internal static string Value_Money {
            get {
                return ResourceManager.GetString("Value_Money", resourceCulture);
            }
        }
        
        internal static string Value_NA {
            get {
                return ResourceManager.GetString("Value_NA", resourceCulture);
            }
        }
        
        internal static string Value_NChar {
            get {
                return ResourceManager.GetString("Value_NChar", resourceCulture);
            }
        }
        
        internal static string Value_No {
            get {
                return ResourceManager.GetString("Value_No", resourceCulture);
            }
        }
        
        internal static string Value_NText {
            get {
                return ResourceManager.GetString("Value_NText", resourceCulture);
            }
        }
        
        internal static string Value_Numeric {
            get {
                return ResourceManager.GetString("Value_Numeric", resourceCulture);
            }
        }
        
        internal static string Value_NVarChar {
            get {
                return ResourceManager.GetString("Value_NVarChar", resourceCulture);
            }
        }
        
        internal static string Value_Real {
            get {
                return ResourceManager.GetString("Value_Real", resourceCulture);
            }
        }
        
        internal static string Value_Row {
            get {
                return ResourceManager.GetString("Value_Row", resourceCulture);
            }
        }
        
        internal static string Value_ScalarFunction {
            get {
                return ResourceManager.GetString("Value_ScalarFunction", resourceCulture);
            }
        }
        
        internal static string Value_SmallDateTime {
            get {
                return ResourceManager.GetString("Value_SmallDateTime", resourceCulture);
            }
        }
        
        internal static string Value_SmallInt {
            get {
                return ResourceManager.GetString("Value_SmallInt", resourceCulture);
            }
        }

        internal static string Value_SmallMoney {
            get {
                return ResourceManager.GetString("Value_SmallMoney", resourceCulture);
            }
        }
        
        internal static string Value_SqlVariant {
            get {
                return ResourceManager.GetString("Value_SqlVariant", resourceCulture);
            }
        }
        
        internal static string Value_SystemType {
            get {
                return ResourceManager.GetString("Value_SystemType", resourceCulture);
            }
        }
        
        internal static string Value_TableConstraint {
            get {
                return ResourceManager.GetString("Value_TableConstraint", resourceCulture);
            }
        }
        
        internal static string Value_TableValuedFunction {
            get {
                return ResourceManager.GetString("Value_TableValuedFunction", resourceCulture);
            }
        }
        
        internal static string Value_Text {
            get {
                return ResourceManager.GetString("Value_Text", resourceCulture);
            }
        }
        
        internal static string Value_Timestamp {
            get {
                return ResourceManager.GetString("Value_Timestamp", resourceCulture);
            }
        }
        
        internal static string Value_TinyInt {
            get {
                return ResourceManager.GetString("Value_TinyInt", resourceCulture);
            }
        }
        
        internal static string Value_Udt {
            get {
                return ResourceManager.GetString("Value_Udt", resourceCulture);
            }
        }
        
        internal static string Value_UniqueIdentiifer {
            get {
                return ResourceManager.GetString("Value_UniqueIdentiifer", resourceCulture);
            }
        }
        
        internal static string Value_UserType {
            get {
                return ResourceManager.GetString("Value_UserType", resourceCulture);
            }
        }
        
        internal static string Value_VarBinary {
            get {
                return ResourceManager.GetString("Value_VarBinary", resourceCulture);
            }
        }
        
        internal static string Value_VarChar {
            get {
                return ResourceManager.GetString("Value_VarChar", resourceCulture);
            }
        }
        
        internal static string Value_Xml {
            get {
                return ResourceManager.GetString("Value_Xml", resourceCulture);
            }
        }
        
        internal static string Value_Yes {
            get {
                return ResourceManager.GetString("Value_Yes", resourceCulture);
            }
        }
    }
}
