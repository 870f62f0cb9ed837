/*
 * Kind of a license; License.ToString writes Demo as 0, Customer as 1 and Internal as 2.
 */
namespace DocumentTextInternal {
	internal enum LicenseKind {
		Demo,
		Customer,
		Internal
	}
}
