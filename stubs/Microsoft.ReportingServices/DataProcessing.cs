// Stand-in for the report server's data-processing extension interfaces: only the members that 005's wrappers implement.
// Enum values equal System.Data's, as 005 casts between the two.
using System;
using System.Collections;
using Microsoft.ReportingServices.Interfaces;

namespace Microsoft.ReportingServices.Interfaces
{
    public interface IExtension
    {
        string LocalizedName { get; }
        void SetConfiguration(string configuration);
    }
}

namespace Microsoft.ReportingServices.DataProcessing
{
    public enum CommandType { Text = 1, StoredProcedure = 4 }

    [Flags]
    public enum CommandBehavior { SingleResult = 1, SchemaOnly = 2 }

    public interface IDbConnection : IDisposable, IExtension
    {
        string ConnectionString { get; set; }
        int ConnectionTimeout { get; }
        IDbTransaction BeginTransaction();
        void Open();
        void Close();
        IDbCommand CreateCommand();
    }

    public interface IDbConnectionExtension : IDbConnection
    {
        string Impersonate { set; }
        string UserName { set; }
        string Password { set; }
        bool IntegratedSecurity { get; set; }
    }

    public interface IDbTransaction : IDisposable
    {
        void Commit();
        void Rollback();
    }

    public interface IDbCommand : IDisposable
    {
        string CommandText { get; set; }
        int CommandTimeout { get; set; }
        CommandType CommandType { get; set; }
        IDataParameterCollection Parameters { get; }
        IDbTransaction Transaction { get; set; }
        IDataReader ExecuteReader(CommandBehavior behavior);
        IDataParameter CreateParameter();
        void Cancel();
    }

    public interface IDataParameter
    {
        string ParameterName { get; set; }
        object Value { get; set; }
    }

    public interface IDataParameterCollection : IEnumerable
    {
        int Add(IDataParameter parameter);
    }

    public interface IDataReader : IDisposable
    {
        int FieldCount { get; }
        Type GetFieldType(int fieldIndex);
        string GetName(int fieldIndex);
        int GetOrdinal(string fieldName);
        object GetValue(int fieldIndex);
        bool Read();
    }
}
