/*
 * Describes connection settings for the Sybase.Data.AseClient provider in the Visual Studio data
 * tools. It lists the properties shown as basic ones and judges a connection complete only when
 * Server, Port and User ID hold non-empty strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Windows.Forms;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.AdoDotNet;

namespace Sybase.VSIntegration4.ASE
{
    class AseDataConnectionProperties : AdoDotNetConnectionProperties
    {
        /// <summary>
        /// Names the provider invariant only, so the property set starts empty.
        /// </summary>
        public AseDataConnectionProperties() 
            : base("Sybase.Data.AseClient")
        {
        }

        /// <summary>
        /// Loads the given connection string into the property set for the same provider.
        /// </summary>
        public AseDataConnectionProperties(string connectionString)
            : base("Sybase.Data.AseClient", connectionString)
        {
        }

        public override void Reset(string propertyName)
        {
            base.Reset(propertyName);
        }

        /// <summary> Return property names of basic properties what shown in wizard. </summary>
        public override string[] GetBasicProperties()
        {
            // The returned array keeps this insertion order.
            List<String> properties = new List<String>();
            properties.Add("Server");
            properties.Add("Port");
            properties.Add("User ID");
            properties.Add("Password");
            properties.Add("Initial Catalog");
            properties.Add("Persist Security Info");
            properties.Add("QuotedIdentifier");
            properties.Add("EnableTracing");
            properties.Add("Dynamic_Prepare");
            return properties.ToArray();
        }

        /// <summary>
        /// Password and Initial Catalog are not required here. A value that is not a string, such
        /// as a Port stored as an int, counts as missing because the "is string" test fails.
        /// </summary>
        public override bool IsComplete
        {
            get
            {
                //If Server is null or "", return false.
                if (!(this["Server"] is string) || ((this["Server"] as string).Length == 0))
                {
                    return false;
                }

                //If Port or User ID is null or "", return false.
                if (!(this["Port"] is string) || ((this["Port"] as string).Length == 0) || (!(this["User ID"] is string) || ((this["User ID"] as string).Length == 0)))
                {
                    return false;
                }
                return true;
            }
        }

    }
}
