/*
 * Index kinds read from the Index attribute when classes are generated.
 */
namespace InterSystems.XEP.Attributes
{
	public enum IndexType
	{
		none = 0,
		bitmap = 1,
		bitslice = 2,
		simple = 3,
		idkey = 4
	}
}
