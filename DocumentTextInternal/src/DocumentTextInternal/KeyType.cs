/*
 * Marks a KeyBlob as holding only the public key or the full key pair.
 */
namespace DocumentTextInternal {
	internal enum KeyType {
		Public,
		Private
	}
}
