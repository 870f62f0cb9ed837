using System;

namespace InterSystems.XEP.Attributes
{
	/// <summary>
	/// You can instruct the framework to ignore a particular field or
	/// property if you don't want it persisted. To do so, just annotate the 
	/// member with the [Transient] attribute.
	/// </summary>
	/// <code><![CDATA[
	/// class Contact {
	///     [Transient]
	///     public int TransientProperty {
	///         get {}
	///         set {}
	///     }
	/// }
	/// ]]></code>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
	public class Transient : Attribute
	{
	}
} // namespace
