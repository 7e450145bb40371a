/*
 * Declares the attribute types that tag COM-visible classes, properties and interfaces for event
 * handling, plus an exception type. ComEventAttribute is a marker with no data, while
 * ComEventReferenceAttribute records the event interface type passed to its constructor.
 * JamInteropException provides the usual exception constructors, taking default messages from
 * StringResources.
 */
namespace Jam.Interop {
  using System;
  using System.Runtime.InteropServices;
  using System.Runtime.Serialization;

  [ComVisible(true)]
  [Guid("9CDFB24C-62C3-45C5-9B9C-039C90A40614")]
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Interface, Inherited = true, AllowMultiple = false)]
  public sealed class ComEventAttribute : Attribute {
    public ComEventAttribute() { }
  }

  /// <summary>
  /// Marks a COM class with the event interface that its host sinks are given through.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
  public sealed class ComEventReferenceAttribute : Attribute {
    public ComEventReferenceAttribute(Type pEventInterface) {
      // The type is stored as given, with no check that it is an interface or non-null.
      EventInterface = pEventInterface;
    }

    public Type EventInterface { get; }
  }

  [Serializable]
  public class JamInteropException : Exception {
    public JamInteropException()
      : base(StringResources.GetString(19209)) { }

    public JamInteropException(string pMessage)
      : base(pMessage) { }

    /// <summary>
    /// Wraps the inner exception under a fixed resource message rather than reusing the inner
    /// exception's own message.
    /// </summary>
    public JamInteropException(Exception pException)
      : base(StringResources.GetString(19136), pException) { }

    public JamInteropException(string pMessage, Exception pException)
      : base(pMessage, pException) { }

    /// <summary>
    /// Lets a [Serializable] exception be rebuilt on deserialization; being protected, only the
    /// runtime and subclasses can call it.
    /// </summary>
    protected JamInteropException(SerializationInfo pInfo, StreamingContext pContext)
      : base(pInfo, pContext) { }

    /// <summary>
    /// Adds no fields of its own, so it only defers to the base.
    /// </summary>
    public override void GetObjectData(SerializationInfo pInfo, StreamingContext pContext) {
      base.GetObjectData(pInfo, pContext);
    }
  }
}
