/*
 * An ISession that builds node references and value lists through their flag-taking constructor
 * overloads, passing true and no connection handle; the named reference is built from the name
 * alone.
 */
namespace InterSystems.Globals
{
	internal class NonThreadSpecificSession : ISession
	{
		internal NonThreadSpecificSession()
		{
		}
		public NodeReference CreateNodeReference()
		{
			return new NodeReference(true);
		}
		public NodeReference CreateNodeReference(string name)
		{
			return new NodeReference( name);
		}
		public NodeReference CreateClassNodeReference(string className)
		{
			return new NodeReference(className, true);
		}
		public ValueList CreateList()
		{
			return new ValueList(true);
		}
		public ValueList CreateList(int bufferSize)
		{
			return new ValueList(true, bufferSize);
		}
	}
}
