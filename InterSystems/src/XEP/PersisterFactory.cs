namespace InterSystems.XEP
{
	/// <summary>Sets up an event persister for subsequent stores of and queries for serial objects.</summary>
	public class PersisterFactory
	{
		internal const string PROTOCOL_VERSION = "0";
		/// <summary>Create an <tt>EventPersister</tt> for serial objects.</summary>
		/// <returns>A new <tt>EventPersister</tt> value.</returns>
		public static EventPersister CreatePersister()
		{
			return new EventPersister();
		}
	}
}
