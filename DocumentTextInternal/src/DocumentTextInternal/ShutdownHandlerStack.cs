/*
 * Keeps one process-wide stack of shutdown callbacks, created by the static constructor. Its
 * constructor hooks OnShutdown to both DomainUnload and ProcessExit of the current AppDomain.
 * Register pushes each callback under a shared lock, and OnShutdown takes the same lock to run
 * them, so registration and shutdown cannot interleave.
 */
using System;
using System.Security;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Collections;
namespace DocumentTextInternal
{
 internal class ShutdownHandlerStack : Stack
 {
  private static object syncRoot;
  internal static ShutdownHandlerStack Instance;
  [SecurityCritical]
  static ShutdownHandlerStack()
  {
   syncRoot = new object();
   Instance = new ShutdownHandlerStack();
  }

  [SecuritySafeCritical]
  private ShutdownHandlerStack()
  {
   EventHandler handler = new EventHandler(this.OnShutdown);
   AppDomain.CurrentDomain.DomainUnload += handler;
   AppDomain.CurrentDomain.ProcessExit += handler;
  }

  [SecuritySafeCritical]
  internal void Register(EventHandler handler)
  {
   bool lockTaken = false;
   RuntimeHelpers.PrepareConstrainedRegions();
   try
   {
    RuntimeHelpers.PrepareConstrainedRegions();
    // The ref flag tells the finally block whether the lock was actually taken, so it never exits
    // a lock it does not hold.
    System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
    // Prepares the handler ahead of time so it can run inside a constrained region during
    // shutdown.
    RuntimeHelpers.PrepareDelegate(handler);
    this.Push(handler);
   }
   finally
   {
    if (lockTaken)
    {
     System.Threading.Monitor.Exit(syncRoot);
    }
   }
  }

  [PrePrepareMethod]
  [SecurityCritical]
  private void OnShutdown(object sender, EventArgs e)
  {
   IEnumerator enumerator;
   IDisposable disposable;
   bool lockTaken = false;
   RuntimeHelpers.PrepareConstrainedRegions();
   try
   {
    RuntimeHelpers.PrepareConstrainedRegions();
    System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
    enumerator = this.GetEnumerator();
    try
    {
     // Stack enumeration starts at the top, so the most recently registered handler runs first.
     while (enumerator.MoveNext())
     {
      ((EventHandler)enumerator.Current).Invoke(sender, e);
     }
    }
    finally
    {
     disposable = enumerator as IDisposable;
     if (disposable != null)
     {
      disposable.Dispose();
     }
    }
   }
   finally
   {
    if (lockTaken)
    {
     System.Threading.Monitor.Exit(syncRoot);
    }
   }
  }
 }
};
