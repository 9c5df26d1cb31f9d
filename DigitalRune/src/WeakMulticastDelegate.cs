using System;
using System.Collections.Generic;
using System.Diagnostics;
using Internal;


namespace DigitalRune
{
  /// <summary>
  /// A delegate that manages weak references to the <see cref="Delegate"/>s that should be invoked.
  /// </summary>
  [DebuggerDisplay("Count = {Count}")]
  public class WeakMulticastDelegate
  {
    /// <summary>
    /// The list of weak references.
    /// </summary>
    private readonly List<WeakDelegateReference> delegateList = new List<WeakDelegateReference>();


    /// <summary>
    /// Gets the number of targets.
    /// </summary>
    public int Count
    {
      get
      {
        // Dead entries are purged first, so the count includes only targets that are still alive.
        RemoveDeadEntries();
        return delegateList.Count;
      }
    }

    /// <overloads>
    /// <summary>
    /// Adds a delegate or a <see cref="WeakReference"/> to a delegate.
    /// </summary>
    /// </overloads>
    /// 
    /// <summary>
    /// Adds a delegate.
    /// </summary>
    /// <param name="delegate">The delegate that should be added.</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="delegate"/> is <see langword="null"/>.
    /// </exception>
    /// <remarks>
    /// This method wraps the specified delegate in a <see cref="WeakReference"/>.
    /// </remarks>
    public void Add(Delegate @delegate)
    {
      if (@delegate == null)
        throw new ArgumentNullException("delegate");
      
      // Dead entries are purged only when the list is full. This keeps most adds cheap and frees
      // slots before the list has to grow its capacity.
      if (delegateList.Count == delegateList.Capacity)
        RemoveDeadEntries();

      delegateList.Add(new WeakDelegateReference(@delegate));
    }

    /// <summary>
    /// Removes a delegate.
    /// </summary>
    /// <param name="delegate">The delegate that should be removed.</param>
    /// <remarks>
    /// This method removes the specified delegate from the list of weak references.
    /// </remarks>
    public void Remove(Delegate @delegate)
    {
      // Iterating backwards keeps the indices of unvisited entries valid after RemoveAt. Only the
      // most recently added match is removed, so a delegate added twice needs two calls. Dead
      // entries passed on the way are dropped as well.
      for (int i = delegateList.Count - 1; i >= 0; i--)
      {
        WeakDelegateReference item = delegateList[i];

        // A null Reference marks an entry without a target, which is treated as a static method.
        if (item.Reference != null)
        {
          // Unwrap weak reference to d.Target.
          object dTarget = item.Reference.Target;

          if (dTarget == null)
          {
            // d.Target is dead => Remove dead reference from list.
            delegateList.RemoveAt(i);
          }
          else if (dTarget == @delegate.Target && item.Method.Equals(@delegate.Method))
          {
            // d.Target and d.Method match the specified delegate => 
            // Remove weak reference and return.
            delegateList.RemoveAt(i);
            return;
          }
        }
        else if (@delegate.Target == null && item.Method.Equals(@delegate.Method))
        {
          // Static method matches the specified delegate => Remove entry and return.
          delegateList.RemoveAt(i);
          return;
        }
      }
    }

    /// <summary>
    /// Invokes the delegate.
    /// </summary>
    /// <param name="args">The delegate's parameters.</param>
    public void Invoke(params object[] args)
    {
      RemoveDeadEntries();

      // Make a copy of the list because the underlying list may change.
      // (E.g. RemoveDeadEntries() may be called while invoking a target.)
      // Calling DynamicInvoke() because the delegate is of an unknown type.
      foreach (WeakDelegateReference item in delegateList.ToArray())
        item.DynamicInvokeMethod(args);
    }

    /// <summary>
    /// Removes all dead references.
    /// </summary>
    private void RemoveDeadEntries()
    {
      // Backwards iteration, so RemoveAt never makes the loop skip the entry that follows.
      for (int i = delegateList.Count - 1; i >= 0; i--)
      {
        // Test if weak reference is dead.
        if (!delegateList[i].IsAlive)
          delegateList.RemoveAt(i);
      }
    }
  }
}
