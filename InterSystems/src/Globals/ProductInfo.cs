using System;

namespace InterSystems.Globals
{
    /// <summary>
    /// Provides information about the Globals product.
    /// </summary>
    public class ProductInfo
    {
        private ProductInfo()
        {
        }
        /// <summary>
        /// Returns information about the current connected server product.
        /// </summary>
        /// <returns>A string containing the product build date and version number</returns>
        [Obsolete("Replaced by Connection.GetProductVersion")]
        public static string GetProductVersion()
        {
            Connection connection = null;

            if(ConnectionContext.ConnectionExists())
                connection = ConnectionContext.GetConnection();
            
            if(connection == null || !connection.IsConnected())
                throw new GlobalsException("Must connect before calling ProductInfo.GetProductVersion()");
            
            return connection.GetProductVersion();
        }
    }

}
