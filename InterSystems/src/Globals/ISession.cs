/*
 * Contract for factories that create node references and value lists for a session.
 */
namespace InterSystems.Globals
{
	internal interface ISession
	{
		NodeReference CreateNodeReference();
		NodeReference CreateNodeReference(string name);
		NodeReference CreateClassNodeReference(string className);
		ValueList CreateList();
		ValueList CreateList(int bufferSize);
	}
}
