/*
 * Hands out Connection objects under one of two threading models: a single shared connection, or
 * one connection for each native thread id, kept in a dictionary. The model comes from a static
 * option set through SetOption. The first connection request fixes that model, because
 * SetImplMethods then loads the matching native method wrapper and passes it to the other Globals
 * classes. Once a shared connection or the per-thread dictionary exists, a request under the other
 * model throws a GlobalsException, so SetOption must be called before the first GetConnection.
 * Methods marked Synchronized take the type-wide lock, so connection creation and option changes
 * are serialized.
 */
using System;
using System.Runtime.InteropServices;

namespace InterSystems.Globals
{
/// <summary>
/// Context object for connections.
/// The purpose of this class is to determine whether connections
/// are single-threaded or multi-threaded and construct an object
/// of the correct class of the various threading choices
/// </summary>
//////////////////////////////////////////////////////////////////////////
public class ConnectionContext
{
        /// <summary>
        /// Windows API that adds a directory to the DLL search path; SetImplMethods calls it with
        /// GLOBALS_HOME\bin before creating any native wrapper, so native libraries loaded
        /// afterwards can be resolved from there.
        /// </summary>
        [DllImport ("Kernel32.dll")]
        static unsafe extern int SetDllDirectory (char* path);

        [DllImport ("mdsdotnett" , CharSet = CharSet.Ansi)]
        static extern void isc_globals_ValueList_closeDotNetImpl (long impl);
//////////////////////////////////////////////////////////////////////////
// Constants:
//////////////////////////////////////////////////////////////////////////
  public const int THREADING_MODEL = 1;
  /// <summary>
  /// These two are the only values GetConnection and SetImplMethods accept for the THREADING_MODEL
  /// option; any other stored value makes them throw.
  /// </summary>
  public const int THREADING_MODEL_NON_THREAD_SPECIFIC = 2;
  public const int THREADING_MODEL_THREAD_SPECIFIC = 3;

//////////////////////////////////////////////////////////////////////////
// Static fields:
//////////////////////////////////////////////////////////////////////////
      internal static int threadingModel = THREADING_MODEL_NON_THREAD_SPECIFIC;
      /// <summary>
      /// Set only under the shared model; while non-null it blocks thread-specific requests.
      /// </summary>
      private static Connection __theConnection = null;
      /// <summary>
      /// Created once by SetImplMethods and shared with other classes; once non-null, the threading
      /// model is fixed for the process.
      /// </summary>
      private static MethodWrapper __implMethods = null;
      /// <summary>
      /// The model the wrapper was created for, which later SetImplMethods calls compare against;
      /// it stays 0 until then.
      /// </summary>
      private static int __implThreadingModel = 0;
      /// <summary>
      /// Maps a native thread id (a boxed long) to that thread's Connection; the dictionary blocks
      /// the shared model as soon as it exists, even while empty.
      /// </summary>
      private static System.Collections.Specialized.ListDictionary __threadConnections = null;

//////////////////////////////////////////////////////////////////////////
// Constructors:
//////////////////////////////////////////////////////////////////////////
 /// <summary>
 /// Constructor
 /// </summary>
 ///
  protected ConnectionContext()
   {
   }
//////////////////////////////////////////////////////////////////////////
// Static methods:
//////////////////////////////////////////////////////////////////////////

  /// <summary>
  /// creates a default connection
  /// </summary>
  ///
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
  public static Connection GetConnection() {
   // Returns the connection for the current model and creates it on first use. Example: after
   // SetOption(THREADING_MODEL, 3), two threads calling this get two distinct Connections stored
   // in the dictionary, and a repeat call on either thread returns the one already stored.
   Connection conn = null;

   if (threadingModel == THREADING_MODEL_NON_THREAD_SPECIFIC)
     {
      if (__threadConnections != null)
      {
         throw new GlobalsException("Cannot start non-thread-specific connection, thread-specific connection already exists");
      }

      // The wrapper is loaded only on the first shared request; later calls return the cached
      // connection without calling SetImplMethods.
      if (__theConnection == null)
      {
         // setup API Methods for all to use...
         SetImplMethods();

         __theConnection = new Connection();
      }
      
      // current thread connection
      conn = __theConnection;
    }
   else if (threadingModel == THREADING_MODEL_THREAD_SPECIFIC)
    {
      if (__theConnection != null)
       {
         throw new GlobalsException("Cannot start thread-specific connection, non-thread-specific connection already exists");
       }

      if (__threadConnections == null )
      {
          __threadConnections = new System.Collections.Specialized.ListDictionary();
      }

      // setup API Methods for all to use...
      SetImplMethods();

      // The key is the thread id reported by the native wrapper, which is why SetImplMethods must
      // run first; that call also throws if the wrapper was already loaded for the shared model.
      long threadId = __implMethods.Connection_getCurrentThreadId();

      // current thread connection
      conn = (Connection)__threadConnections[threadId];
      if (conn == null)
      {
         conn = new Connection();
         __threadConnections.Add(threadId, conn);
      }
    }
   else
     {
      // Reached when SetOption stored a value other than 2 or 3, because SetOption does not check
      // the value.
      throw new GlobalsException("Invalid threading model option " + threadingModel);
     }
  return conn;
  }
//////////////////////////////////////////////////////////////////////////
/// <summary>
/// Creates a specific connection as transient object.
/// </summary>
/// <param name="connectionClassName">String</param>
///
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
  public static Connection GetConnection(String connectionClassName) {
  // Works like GetConnection(), but the connection is an instance of the named type, created with
  // Activator.CreateInstance, which needs a public parameterless constructor. An existing
  // connection for the current model is reused if it is of that type or a subclass of it;
  // otherwise the method throws instead of replacing it.
  Connection result = null;

  // Stays 0 under the shared model, where it is never used as a key.
  long threadId = 0;

  Type connectionClass = Type.GetType(connectionClassName);
  if (connectionClass == null) {
    throw new
      GlobalsException("Cannot find class " + connectionClassName);
  }
  // IsSubclassOf is false for the type itself, so naming Connection exactly is rejected.
  // Type.GetType only resolves a type outside this assembly when given an assembly-qualified name.
  if (!connectionClass.IsSubclassOf(Type.GetType("InterSystems.Globals.Connection"))) {
    throw new GlobalsException(connectionClassName +
                              " is not a subclass of InterSystems.Globals.Connection");
    }

    // setup API Methods for all to use...
    SetImplMethods();

   if (threadingModel == THREADING_MODEL_NON_THREAD_SPECIFIC)
    {
      if (__threadConnections != null)
      {
         throw new GlobalsException("Cannot start non-thread-specific connection, thread-specific connection already exists");
      }

      // current thread connection
      result = __theConnection;
    }
   else if (threadingModel == THREADING_MODEL_THREAD_SPECIFIC)
    {
      if (__theConnection != null)
      {
         throw new GlobalsException("Cannot start thread-specific connection, non-thread-specific connection already exists");
      }

      if (__threadConnections == null ) {
          __threadConnections = new System.Collections.Specialized.ListDictionary();
      }

      threadId = __implMethods.Connection_getCurrentThreadId();

      // current thread connection
      result = (Connection)__threadConnections[threadId];
    }
   else
     {
      throw new GlobalsException("Invalid threading model option " + threadingModel);
     }

   if (result != null)
    {
      // Example: if the stored connection is of type B, which derives from A, asking for A or B
      // returns it, but asking for any other subclass of Connection throws.
      if (result.GetType() != connectionClass &&
	  !result.GetType().IsSubclassOf(connectionClass))
	{
	  throw new GlobalsException("A connection already exists "
				    + "which is not an instance of "
				    + connectionClassName);
	}
    }
  else
    {
      try
	{
	  // The result is stored only after construction succeeds, so a failed attempt changes nothing
	  // beyond the dictionary created above.
	  result = (Connection) System.Activator.CreateInstance(connectionClass);

         if (threadingModel == THREADING_MODEL_NON_THREAD_SPECIFIC)
          {
            __theConnection = result;
          }
         else
          {
            __threadConnections.Add(threadId, result);
          }
	}
      catch (Exception e)
	{
	  // Only the inner exception's message is kept; the original exception object is not attached.
	  throw new GlobalsException("Caught exception attempting to construct instance of "
	                            + connectionClassName + ": "
				    + e.Message);
	}
    }
  return (result);
  }
///////////////////////////////////////////////////////////////////////
/// <summary>
/// Set a connection context option
/// </summary>
/// <param name="option">Integer</param>
/// <param name="value">Integer</param>
///
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
  public static void SetOption(int option, int value)
  { switch (option)
  { case THREADING_MODEL:
       threadingModel = value;
       // The value is stored unchecked, and an invalid one only surfaces at the next connection
       // request. Changing the model after either model has started makes later requests throw.
       break;
    default:
       throw new GlobalsException("Invalid option: " + option);
  }  // switch
  }

///////////////////////////////////////////////////////////////////////
/// <summary>
/// Get a connection context option
/// </summary>
/// <param name="option">Integer</param>
///
  public static int GetOption(int option)
  {
    // Reads the option without the type lock that SetOption takes; THREADING_MODEL is the only
    // option recognized.
    switch (option)
      {
         case THREADING_MODEL:
           return threadingModel;
         default:
           throw new GlobalsException("Invalid option: " + option);
      }  // switch
  }

///////////////////////////////////////////////////////////////////////
/// <summary>
/// Remember not to load twice
/// </summary>
///
  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    internal static void SetImplMethods()
    {
      // The body runs once per process. The first caller locates GLOBALS_HOME, points the DLL
      // search path at its bin folder, creates the wrapper for the current model and hands that
      // one wrapper to each class listed below. Later calls only compare the current model with
      // the recorded one and throw on a mismatch.
      if (__implMethods == null)
      {
         String globalsHome = GetGlobalsHome();
         // Example: GLOBALS_HOME set to C:\globals gives C:\globals\bin.
         String dll = globalsHome + "\\bin";

         unsafe
         {
            char* lpPathName = null;
            try
            {
               // The path is copied as an ANSI string into unmanaged memory, and the finally block
               // frees it whether or not the call succeeds.
               lpPathName = (char*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi (dll);

               SetDllDirectory( lpPathName );
            }
            finally
            {
               System.Runtime.InteropServices.Marshal.FreeHGlobal( (System.IntPtr)lpPathName);
            }
         }
         
         if (threadingModel == THREADING_MODEL_NON_THREAD_SPECIFIC)
         {
            __implMethods = new MethodWrapper();
         }
         else if (threadingModel == THREADING_MODEL_THREAD_SPECIFIC)
         {
            __implMethods = new MethodWrapperThreaded();
         }
         else
         {
            throw new GlobalsException("Invalid threading model option " + threadingModel);
         }
         // Recorded only after a valid wrapper exists; a first attempt that throws leaves
         // __implMethods null, so a later call runs the setup again.
         __implThreadingModel = threadingModel;
         
         // These classes receive the very same wrapper instance, so they all use the threading
         // variant chosen above.
         NodeReference.__implMethods = __implMethods;
         Connection.__implMethods = __implMethods;
         ValueList.__implMethods = __implMethods;

         Connection.SetGlobalsHome(globalsHome);

         InterSystems.Globals.Util.SingleProcessClient.__implMethods = __implMethods;
         InterSystems.Globals.Util.SingleProcessSocket.__implMethods = __implMethods;
         InterSystems.Globals.Util.SingleProcessStream.__implMethods = __implMethods;
      }
      else
      {
         if (threadingModel != __implThreadingModel)
         {
           if (threadingModel == THREADING_MODEL_NON_THREAD_SPECIFIC)
           {
             throw new GlobalsException("Cannot start non-thread-specific connection, thread-specific connection already exists");
           }
           else if (threadingModel == THREADING_MODEL_THREAD_SPECIFIC)
           {
             throw new GlobalsException("Cannot start thread-specific connection, non-thread-specific connection already exists");
           }
         }
      }
    }
//////////////////////////////////////////////////////////////////////////
  internal static String GetGlobalsHome()
   {
      // The variable is read on each call; if it is unset, SetImplMethods stops with a
      // GlobalsException before any native setup.
      String home = Environment.GetEnvironmentVariable( "GLOBALS_HOME" );
      if (home == null)
      {
         throw new GlobalsException("Environment variable GLOBALS_HOME is not set");
      }
      return home;
}
///////////////////////////////////////////////////////////////////////
  internal static bool ConnectionExists()
   {
       // True as soon as either model has started, even if the per-thread dictionary holds no
       // entries yet.
       return (__theConnection != null  || __threadConnections != null);
   }

}  // End-of class
}  // End of namespace
