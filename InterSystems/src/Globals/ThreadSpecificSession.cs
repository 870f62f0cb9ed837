/*
 * An ISession bound to one connection handle, given at construction and kept in __impl, that
 * passes the handle into every NodeReference and ValueList it creates; class references also get
 * the true flag.
 */
namespace InterSystems.Globals
{
	internal class ThreadSpecificSession : ISession
	{
		private long __impl;
		internal ThreadSpecificSession(long connectionImpl)
		{
			__impl = connectionImpl;
		}
		public NodeReference CreateNodeReference()
		{
			return new NodeReference( __impl);
		}
		public NodeReference CreateNodeReference(string name)
		{
			return new NodeReference(__impl, name);
		}
		public NodeReference CreateClassNodeReference(string className)
		{
			return new NodeReference(__impl, className, true);
		}
		public ValueList CreateList()
		{
			return new ValueList(__impl);
		}
		public ValueList CreateList(int bufferSize)
		{
			return new ValueList(__impl, bufferSize);
		}
	}
}
