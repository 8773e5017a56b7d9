using VelriBex.Ixmebex.ModbusConfigTool716.Core.Helper;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Devices;

namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors.EventArgs
{
  /// <summary>The <see cref="ProgressChangedEventArgs" /> class provides data for a <see cref="Processor.ProgressChanged" /> event.</summary>
  /// <seealso cref="System.EventArgs" />
  public class ProgressChangedEventArgs : System.EventArgs
  {
    #region Constructors

    /// <summary>Initializes a new instance of the <see cref="ProgressChangedEventArgs" /> class.</summary>
    /// <param name="message">The message describing ended, ending or current action.</param>
    /// <param name="informationLevel">The <see cref="InformationLevel" />.</param>
    /// <param name="progressPercentage">The progress percentage (an integer value between or equal 0 and 100).</param>
    /// <param name="flushMessage">if set to <see langword="true" /> previously reported messages are flushed.</param>
    public ProgressChangedEventArgs(string message, InformationLevel informationLevel, int progressPercentage, bool flushMessage)
    {
      // The value is stored as given. The 0 to 100 range is not checked here.
      Message = message;
      InformationLevel = informationLevel;
      ProgressPercentage = progressPercentage;
      FlushMessage = flushMessage;
    }

    #endregion Constructors

    #region Properties

    /// <summary>Gets a value indicating whether the <see cref="Processor" /> previously reported messages should be flushed.</summary>
    public bool FlushMessage { get; private set; }

    /// <summary>Gets the <see cref="InformationLevel" />.</summary>
    public InformationLevel InformationLevel { get; private set; }

    /// <summary>Gets the message describing ended (<see cref="Processors.InformationLevel.Verbose" /> or <see cref="Processors.InformationLevel.Information" />), ending (<see cref="Processors.InformationLevel.Warning" />) or current (<see cref="Processors.InformationLevel.Default" />) action.</summary>
    public string Message { get; private set; }

    /// <summary>Gets the progress percentage (an integer value between or equal 0 and 100).</summary>
    public int ProgressPercentage { get; private set; }

    #endregion Properties
  }
}
