/*
 * A NodeReference to a process-private global: it lives in the connection's own storage, not in the
 * namespace, so it never shows in a globals directory. GlobalsDirectory keeps its name lists in these.
 */
using System;
using System.Runtime.InteropServices;

namespace InterSystems.Globals
{
	internal class PrivateNodeReference : NodeReference
	{
		internal PrivateNodeReference( long connectionImpl, String name ) : base( connectionImpl, name )
		{
			__implMethods.PrivateNodeReference_initDotNetImpl( __impl );
		}

		// Adds one subnode per global of the namespace ("^name") below this node.
		internal void MergeGlobalsDirectory( String namespc )
		{
			lock( SyncLock )
			{
				unsafe {
					short* unmanagedNamespace = null;
					try
					{
						unmanagedNamespace = (short*)Marshal.StringToHGlobalUni( namespc );
						__implMethods.PrivateNodeReference_mergeGlobalsDirectoryDotNetImpl( __impl, unmanagedNamespace, namespc.Length );
					}
					finally
					{
						Marshal.FreeHGlobal( (IntPtr)unmanagedNamespace );
					}
				}
			}
		}
	}
}
