// Stand-in for the ETL host's runtime types: connection managers and the column data types of the data flow.
using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using Sybase.Data.AseClient;

namespace Microsoft.SqlServer.Dts.Runtime.Wrapper
{
    public enum DataType
    {
        DT_BOOL, DT_BYTES, DT_CY, DT_DATE, DT_DBDATE, DT_DBTIME, DT_DBTIME2, DT_DBTIMESTAMP, DT_DBTIMESTAMP2,
        DT_DBTIMESTAMPOFFSET, DT_DECIMAL, DT_FILETIME, DT_GUID, DT_I1, DT_I2, DT_I4, DT_I8, DT_IMAGE, DT_NTEXT,
        DT_NUMERIC, DT_R4, DT_R8, DT_STR, DT_TEXT, DT_UI1, DT_UI2, DT_UI4, DT_UI8, DT_WSTR
    }

    public interface IDTSConnectionManager100
    {
        string Name { get; }
        object InnerObject { get; }
    }
}

namespace Microsoft.SqlServer.Dts.Runtime
{
    public class ConnectionManager : IDTSConnectionManager100
    {
        public string Name { get; set; }
        public object InnerObject { get; set; }
    }

    public static class DtsConvert
    {
        public static ConnectionManager GetWrapper(IDTSConnectionManager100 connectionManager) => (ConnectionManager)connectionManager;
    }

    // ADO.NET connection manager: hands back a new, closed connection for its connection string.
    public class ConnectionManagerAdoNet
    {
        public string ConnectionString { get; set; }

        public object AcquireConnection(object transaction) => new AseConnection { ConnectionString = ConnectionString };
    }
}
