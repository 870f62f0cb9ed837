namespace InterSystems.XEP.Attributes
{
    using System;

    /// <summary>
    /// This attribute marks an embedded class, property or field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class Embedded : Attribute
    {
    }
}
