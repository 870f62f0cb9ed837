/*
 * Term of a license: Permanent never expires, Limited ends at License.Expires.
 */
namespace DocumentTextInternal {
	internal enum LicenseTerm {
		Permanent,
		Limited
	}
}
