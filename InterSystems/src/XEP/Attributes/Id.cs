namespace InterSystems.XEP.Attributes
{
    using System;

    /// <summary>
    /// This attribute should be used for an ID field.
    /// If the ID of an object should be auto-generated, use the generated property.
    /// To deal with an object who does not have an ID field, 
    /// use InsertObjectNoId and GetObjectNoId instead of InsertObject and GetObject.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple=false, Inherited=false)]
    public class Id:Attribute
    {
        /// <summary>
        /// Indicates whether the ID is generated.
        /// </summary>
        public bool generated = true;
    }
}
