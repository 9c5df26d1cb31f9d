using System;
using System.Reflection;


namespace Internal
{
  /// <summary>
  /// Stores a <see cref="Delegate"/> without keeping its target alive: the target is held by a
  /// <see cref="WeakReference"/>, the method and the delegate type are kept to re-create the
  /// delegate when it is invoked.
  /// </summary>
  internal class WeakDelegateReference
  {
    /// <summary>
    /// The type of the original delegate, needed to re-create it.
    /// </summary>
    private readonly Type delegateType;


    /// <summary>
    /// Gets the weak reference to the target of the delegate.
    /// </summary>
    /// <value>
    /// The weak reference to the delegate's target, or <see langword="null"/> if the delegate
    /// calls a static method.
    /// </value>
    public WeakReference Reference { get; private set; }


    /// <summary>
    /// Gets the method that the delegate calls.
    /// </summary>
    public MethodInfo Method { get; private set; }


    /// <summary>
    /// Gets a value indicating whether the delegate can still be invoked.
    /// </summary>
    /// <value>
    /// <see langword="true"/> if the target is still alive or the delegate calls a static method;
    /// otherwise, <see langword="false"/>.
    /// </value>
    public bool IsAlive
    {
      get { return Reference == null || Reference.IsAlive; }
    }


    /// <summary>
    /// Initializes a new instance of the <see cref="WeakDelegateReference"/> class.
    /// </summary>
    /// <param name="delegate">The delegate.</param>
    public WeakDelegateReference(Delegate @delegate)
    {
      delegateType = @delegate.GetType();
      Method = @delegate.Method;

      if (@delegate.Target != null)
        Reference = new WeakReference(@delegate.Target);
    }


    /// <summary>
    /// Re-creates the delegate and invokes it, if its target is still alive.
    /// </summary>
    /// <param name="args">The delegate's parameters.</param>
    /// <returns>
    /// The value returned by the delegate, or <see langword="null"/> if the target has been
    /// collected.
    /// </returns>
    public object DynamicInvokeMethod(object[] args)
    {
      Delegate @delegate;
      if (Reference == null)
      {
        @delegate = Delegate.CreateDelegate(delegateType, Method);
      }
      else
      {
        // Take a strong reference first, so the target cannot be collected between the check and
        // the call.
        object target = Reference.Target;
        if (target == null)
          return null;

        @delegate = Delegate.CreateDelegate(delegateType, target, Method);
      }

      return @delegate.DynamicInvoke(args);
    }
  }
}
