using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors.Exceptions
{
  /// <summary>The <see cref="ExecuteException" /> represents errors in the VelriBex.Ixmebex.ModbusConfigTool716.Processors assembly.</summary>
  /// <seealso cref="Exception" />
  [Serializable]
  public class ExecuteException : Exception
  {
    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="T:Exceptions.ExecuteException" /> exception.</summary>
    /// <param name="message">The error message that explains the reason for the exception.</param>
    /// <param name="itemPath">The path of the item (an XML element).</param>
    /// <param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
    public ExecuteException(string message, string itemPath, Exception innerException = null)
      : base(message, innerException)
    {
      // This may be null when no element path could be determined.
      ItemPath = itemPath;
    }

    /// <summary>Initializes a new instance of the <see cref="T:Exceptions.ExecuteException" /> exception with serialized data.</summary>
    /// <param name="info">The <see cref="SerializationInfo" /> that holds the serialized object data about the exception being thrown.</param>
    /// <param name="context">The <see cref="StreamingContext" /> that contains contextual information about the source or destination.</param>
    [ExcludeFromCodeCoverage]
    protected ExecuteException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    #endregion Constructors

    #region Properties

    /// <summary>Gets the path of the item (an XML element) on which the exception occured (if an element name could be evaluated, otherwise <see langword="null" />).</summary>
    public string ItemPath { get; private set; }

    #endregion Properties
  }
}
