using System;


namespace DigitalRune
{
  /// <summary>
  /// A delegate that manages weak references to the <see cref="Delegate"/>s that should be invoked.
  /// </summary>
  /// <typeparam name="T">The delegate type.</typeparam>
  public class WeakMulticastDelegate<T>: WeakMulticastDelegate
    where T: class
  {
    // Implementation:
    // To avoid reinventing the wheel, we reuse most features already implemented in the
    // base class. Adding and removing just need to perform some casting.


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
    /// <remarks>
    /// This method wraps the specified delegate in a <see cref="WeakReference"/>.
    /// </remarks>
    /// <exception cref="InvalidCastException">
    /// <paramref name="delegate"/> is not a <see cref="Delegate"/>.
    /// </exception>
    public void Add(T @delegate)
    {
      // T is constrained only to class, so it cannot be cast to Delegate directly. Casting through
      // object defers the check to run time. A null delegate stays null and is rejected by the
      // base Add.
      base.Add((Delegate)(object)@delegate);
    }


    /// <summary>
    /// Removes a delegate.
    /// </summary>
    /// <param name="delegate">The delegate that should be removed.</param>
    /// <remarks>
    /// This method removes the specified delegate from the list of weak references.
    /// </remarks>
    /// <exception cref="InvalidCastException">
    /// <paramref name="delegate"/> is not a <see cref="Delegate"/>.
    /// </exception>
    public void Remove(T @delegate)
    {
      // Same cast as in Add. A T that is not a delegate type throws InvalidCastException here.
      base.Remove((Delegate)(object)@delegate);
    }
  }
}
