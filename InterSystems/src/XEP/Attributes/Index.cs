namespace InterSystems.XEP.Attributes
{
    /// <summary>
	/// Attribute class <c>Index</c> defines index attributes.
	/// </summary>
	[System.AttributeUsage(System.AttributeTargets.Class |
		System.AttributeTargets.Struct,
		AllowMultiple=true, // multiuse attribute
		Inherited = false)] // no derivation
	public class Index : System.Attribute
	{
		/// <value>
		/// <c>name</c> is the index name. It has to be specified.
		/// </value>
		public string name;
		/// <value>
		/// <c>fields</c> are subscript property names. Every name has to match a persistent property name (Public field). It has to have at least one field specified. 
		/// </value>
		public string[] fields;
		/// <value>
		/// <c>type</c> is the index type.
		/// </value>
		public IndexType type;
	}
}
