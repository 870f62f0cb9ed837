namespace Microsoft.Test.CommandLineParsing
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// This attribute marks a property as a required item.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class RequiredAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RequiredAttribute"/> class.
        /// </summary>
        public RequiredAttribute() : base() 
        { 
        }
    }
}
