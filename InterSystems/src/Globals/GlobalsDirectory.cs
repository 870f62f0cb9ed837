using System;

namespace InterSystems.Globals
{
/// <summary>
/// <para>Lists the names of the globals present in the namespace of the
/// current connection.</para>
/// <p>For each global present, the directory contains a single
/// node containing an empty string. Iterating through the nodes of a
/// GlobalsDirectory therefore allows the name of each global present to be obtained
/// in string form. System globals are left out unless they are included
/// through the INCLUDE_SYSTEM_GLOBALS option.
/// </p>
///
/// </summary>
//////////////////////////////////////////////////////////////////////////
public class GlobalsDirectory
{
//////////////////////////////////////////////////////////////////////////
// Option fields:
//////////////////////////////////////////////////////////////////////////

    // Options. 0 = default.
//////////////////////////////////////////////////////////////////////////
    /// <summary>Whether to include system globals in this GlobalsDirectory.
    /// 1 = yes, 0 = no.
    /// 
    /// </summary>
//////////////////////////////////////////////////////////////////////////
        internal const int INCLUDE_SYSTEM_GLOBALS = 0;
//////////////////////////////////////////////////////////////////////////
        internal const int INCLUDE_SYSTEM_GLOBALS_NO = 0;
//////////////////////////////////////////////////////////////////////////
        internal const int INCLUDE_SYSTEM_GLOBALS_YES = 1;
///////////////////////////////////////////////////////////////////////
// Private fields:
///////////////////////////////////////////////////////////////////////
      /// <summary>
      /// name of the directory storage
      /// </summary>
      ///
      private String __name;
      /// <summary>
      /// String namespace
      /// </summary>
      ///
      private String __namespace;
      /// <summary>
      /// connection handle
      /// </summary>
      ///
      private long __connectionImpl;
      /// <summary>
      /// whether system globals are included
      /// </summary>
      ///
      private bool __showAll;
      /// <summary>
      /// reference used for iteration
      /// </summary>
      ///
      private PrivateNodeReference __ppgRef;
      /// <summary>
      /// storage of all globals
      /// </summary>
      ///
      private PrivateNodeReference __allGlobals;
      /// <summary>
      /// storage of non-system globals
      /// </summary>
      ///
      private PrivateNodeReference __nonSysGlobals;
      /// <summary>
      /// is it closed already?
      /// </summary>
      ///
      private bool __closed;
///////////////////////////////////////////////////////////////////////
// Constructor:
///////////////////////////////////////////////////////////////////////
   /// <summary>
   /// Constructor
   /// </summary>
   ///
    protected GlobalsDirectory()
    {
    Connection conn = ConnectionContext.GetConnection();
    if (!conn.IsConnected())
      {
        throw new GlobalsException("Must connect before creating a GlobalsDirectory");
      }
    __connectionImpl = conn.Impl();
    __name = conn.NextGlobalsDirectoryName();
    __namespace = conn.GetNamespace();
    __showAll = false;
    __closed = false;
    __nonSysGlobals = new PrivateNodeReference(__connectionImpl,__name);
    if (__nonSysGlobals == null) {
        throw new GlobalsException("Cannot create GlobalsDirectory instance");
      }
    __allGlobals = new PrivateNodeReference(__connectionImpl, __name+"all");
    if (__allGlobals == null) {
        throw new GlobalsException("Cannot create GlobalsDirectory instance");
      }
    __ppgRef = __nonSysGlobals;
    __allGlobals.MergeGlobalsDirectory(__namespace);
    FilterSysGlobals();

    // Initialize iteration variable
    __ppgRef.SetSubscript(1, "");
      }
//////////////////////////////////////////////////////////////////////////
// Used internally.
//////////////////////////////////////////////////////////////////////////
 internal GlobalsDirectory(String name, String namespc,
    long connectionImpl)
    {
      __connectionImpl = connectionImpl;
      __name = name;
      __namespace = namespc;
      __showAll = false;
      __closed = false;
      __nonSysGlobals = new PrivateNodeReference(connectionImpl,name);
      if (__nonSysGlobals == null) {
        throw new GlobalsException("Cannot create GlobalsDirectory instance");
      }
      __allGlobals = new PrivateNodeReference(
                                        connectionImpl, name+"all");
      if (__allGlobals == null) {
        throw new GlobalsException("Cannot create GlobalsDirectory instance");
      }
      __ppgRef = __nonSysGlobals;
      __allGlobals.MergeGlobalsDirectory(namespc);
      FilterSysGlobals();
      
      // Initialize iteration variable
      __ppgRef.SetSubscript(1, "");
    }
//////////////////////////////////////////////////////////////////////////
// Public methods:
//////////////////////////////////////////////////////////////////////////

///////////////////////////////////////////////////////////////////////
/// <summary>
/// return next.
/// </summary>
///
public virtual String NextGlobalName()
 {
   lock(SyncLock) {

     String name = __ppgRef.NextSubscript();
     if (name != null && name.Length > 0) {
       __ppgRef.SetSubscript(1, name);
       return name.Substring(1);
     }
     return (name);
   }
 }
///////////////////////////////////////////////////////////////////////
/// <summary>
/// next global.
/// </summary>
/// <param name="globalName">global key</param>
///
public virtual String NextGlobalName(String globalName)
 {
   lock(SyncLock) {
    if (globalName.Length > 0) {
      globalName = "^" + globalName;
    }
    __ppgRef.SetSubscript(1, globalName);

    return NextGlobalName();
   }
 }
///////////////////////////////////////////////////////////////////////
/// <summary>
/// previous 
/// </summary>
///
 public virtual string PreviousGlobalName()
 {
   lock(SyncLock) {

     String name = __ppgRef.PreviousSubscript();
     if (name != null && name.Length > 0) {
       __ppgRef.SetSubscript(1, name);
       return name.Substring(1);
     }
     return (name);
   }
 }
///////////////////////////////////////////////////////////////////////
/// <summary>
/// previous 
/// </summary>
/// <param name="globalName">global key</param>
///
public virtual String PreviousGlobalName(String globalName)
 {
   lock(SyncLock) {
    if (globalName.Length > 0) {
      globalName = "^" + globalName;
    }
    __ppgRef.SetSubscript(1, globalName);

    return PreviousGlobalName();
   }
 }
// Resynchronize cached database names with database.
///////////////////////////////////////////////////////////////////////
/// <summary>
/// updates cache
/// </summary>
///
public virtual void Refresh()
 {
   lock(SyncLock) {

    if (__closed) {
      throw new GlobalsException(
         "Cannot use instance of GlobalsDirectory after " +
         "close() has been called", GlobalsException.METHOD_CALLED_AFTER_CLOSE);
    }

   // Get the current subscript so that the iteration state can be retained.
   String name = __ppgRef.GetStringSubscript(1);

   __allGlobals.SetSubscriptCount(0);
   __allGlobals.Kill();
   __nonSysGlobals.SetSubscriptCount(0);
   __nonSysGlobals.Kill();
   __allGlobals.MergeGlobalsDirectory(__namespace);
   FilterSysGlobals();

   // Set the subscript back to the previous getting the same iteration position.
   __ppgRef.SetSubscript(1, name);
   }
 }
///////////////////////////////////////////////////////////////////////
// not yet documented for public use
///////////////////////////////////////////////////////////////////////
internal virtual void SetOption(int option, int value)
  {
 switch (option)
  {
  case INCLUDE_SYSTEM_GLOBALS:
  {
   bool newShowAll;
   if (value == INCLUDE_SYSTEM_GLOBALS_YES)
   {
     newShowAll = true;
   }
   else if (value == INCLUDE_SYSTEM_GLOBALS_NO) {
     newShowAll = false;
   }
   else {
     throw new GlobalsException(
          "Invalid option value for INCLUDE_SYSTEM_GLOBALS: " + value);
   }
   if (newShowAll != __showAll) {
     String target = __ppgRef.GetStringSubscript(1);
     if (newShowAll) {
       __ppgRef = __allGlobals;
     } else {
       __ppgRef = __nonSysGlobals;
     }
    __ppgRef.SetSubscript(1, target);
    __showAll = newShowAll;
   }
   break;
  }  // INCLUDE_SYSTEM_GLOBALS
 default:
  throw new GlobalsException(
         "Invalid option: " + option);
}  // switch
}
///////////////////////////////////////////////////////////////////////
/// <summary>
/// Get option
/// </summary>
/// <param name="option">integer</param>
///
internal virtual int GetOption(int option)
  {
 switch (option)
  {
  case INCLUDE_SYSTEM_GLOBALS:
      {
         if (__showAll)
         {
           return INCLUDE_SYSTEM_GLOBALS_YES;
         }
         return INCLUDE_SYSTEM_GLOBALS_NO;
      }
 default:
  throw new GlobalsException(
             "Invalid option: " + option);
  }  // switch
}
///////////////////////////////////////////////////////////////////////
/// <summary>
/// Close Directory for good
/// </summary>
///
public virtual void Close()
  {
    lock(SyncLock) {
    if (!__closed) {
      __closed = true;
      __allGlobals.SetSubscriptCount(0);
      __allGlobals.Kill();
      __allGlobals.Close();
      __nonSysGlobals.SetSubscriptCount(0);
      __nonSysGlobals.Kill();
      __nonSysGlobals.Close();
    }
   }
 }
///////////////////////////////////////////////////////////////////////
public virtual object SyncLock
{
   get {
    return this ;
   }
}
///////////////////////////////////////////////////////////////////////
/// <summary>
/// Filter Non System Globals
/// </summary>
///
private void FilterSysGlobals()
{
    // Initialize iteration variable
    __allGlobals.SetSubscript(1, "");
    String subscript;

    do {
      subscript = __allGlobals.NextSubscript();
      if (subscript.Length > 0 && !IsSysGlobal(subscript))
      {
	__nonSysGlobals.SetSubscript(1, subscript);
	__nonSysGlobals.Set("");
      }
      __allGlobals.SetSubscript(1, subscript);
    } while (subscript.Length > 0);
}

///////////////////////////////////////////////////////////////////////
/// <summary>
/// Is it System Globals
/// </summary>
/// <param name="globalName">String</param>
///
private bool IsSysGlobal(String globalName)
{
  if (	( globalName.Length >= 11 && globalName.Substring(0,11).Equals("^CacheAudit") ) ||
        ( globalName.Length >= 10 && globalName.Substring(0,10).Equals("^CacheTemp") ) ||
	( globalName.Length >=  6 && globalName.Substring(0, 6).Equals("^mtemp") ) ||
	( globalName.Length >=  5 && ( globalName.Substring(0, 5).Equals("^%ISC") ||
				     globalName.Substring(0, 5).Equals("^%odd") ||
				     globalName.Substring(0, 5).Equals("^%nis") ||
				     globalName.Substring(0, 5).Equals("^%csp") ) ) ||
	( globalName.Length >=  4 && ( globalName.Substring(0, 4).Equals("^odd") ||
				     globalName.Substring(0, 4).Equals("^ISC") ||
				     globalName.Substring(0, 4).Equals("^%MV") ) ) ||
	( globalName.Length >=  3 && ( globalName.Substring(0, 3).Equals("^%q") ) ) ||
	( globalName.Equals("^ROUTINE") ||
	  globalName.Equals("^rMAC") ||
	  globalName.Equals("^rINC") ||
	  globalName.Equals("^rOBJ") ||
	  globalName.Equals("^rMAP") ||
	  globalName.Equals("^rBACKUP") ||
	  globalName.Equals("^rINCSAVE") ||
	  globalName.Equals("^rMACSAVE") ||
	  globalName.Equals("^rINDEX") ||
	  globalName.Equals("^rINDEXCLASS") ||
	  globalName.Equals("^rINDEXSQL") ||
	  globalName.Equals("^rINDEXEXT") ||
	  globalName.Equals("^%SYS") ||
	  globalName.Equals("^%tercap") ||
	  globalName.Equals("^%sqlcq") ||
	  globalName.Equals("^SYS") ||
          globalName.Equals("^NET")
	)
  ) {
    return true;
  }
  return false;
}
}  // End-of class GlobalsDirectory
}  // End-of Namespace
