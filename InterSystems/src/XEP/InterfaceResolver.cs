/*
 * Callback that maps an interface to the concrete type to generate for it.
 */
using System;
namespace InterSystems.XEP
{
	public interface InterfaceResolver
	{
		Type GetImplementationType(Type declaringClass, string fieldName, Type interfaceClass);
	}
}
