using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Knx.Ets.Sdk;
using Microsoft.Win32;
using VelriBex.Ixmebex.ModbusConfigTool716.App.Properties;
using VelriBex.Ixmebex.ModbusConfigTool716.App.UI.Commands;
using VelriBex.Ixmebex.ModbusConfigTool716.App.UI.Helper;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.DebugExporters;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Devices;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.EventArgs;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.Exceptions;
using VelriBex.Ixmebex.ModbusConfigTool716.Processors.ModbusGateway716;

namespace VelriBex.Ixmebex.ModbusConfigTool716.App.UI.ViewModels
{
    /// <summary>
    /// This view model controls the progress bar and the overall end user dialog.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        #region private members

        /// <summary>
        /// A new source is created for each run and disposed and reset to null when the run ends.
        /// Null therefore means that nothing is running.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        private bool isSpinnerGridVisible;
        private string jsonConfiguration;
        private string jsonConfigurationLineNumbers;

        /// <summary>
        /// A new logger is created for each processor run. It stays null until the first run gets
        /// past processor creation.
        /// </summary>
        private Logger logger;
        private int progressPercentage;
        private bool writeLog;

        #endregion

        #region public properties

        /// <summary>
        /// Cancels all processes.
        /// </summary>
        public BasicCommand CancelProcessCommand { get; private set; }

        /// <summary>
        /// Gets the command that exports the parameters from the device to a CSV file.
        /// </summary>
        public AsyncCommand CreateParameterExportCommand { get; private set; }

        /// <summary>
        /// Gets the command that exports the .NET objects of the original standard mapping to an XML file.
        /// </summary>
        public AsyncCommand CreateStandardMappingCommand { get; private set; }

        /// <summary>
        /// Gets the command that exports the parameters to a JSON configuration.
        /// </summary>
        public AsyncCommand ExportParametersToJsonCommand { get; private set; }

        /// <summary>
        /// Gets the command that exports the JSON configuration to a file.
        /// </summary>
        public BasicCommand ExportJsonToFileCommand { get; private set; }

        /// <summary>
        /// Gets the command that imports a JSON configuration from a file.
        /// </summary>
        public BasicCommand ImportJsonFromFileCommand { get; private set; }

        /// <summary>
        /// Gets the command that imports the parameters to a JSON configuration.
        /// </summary>
        public AsyncCommand ImportParametersFromJsonCommand { get; private set; }

        /// <summary>
        /// This value is always false, because in debug mode the message box would occur behind the VS window, because VS has the focus, not the ETS window.
        /// </summary>
        public bool IsDebugModeActive => false;
        
        public bool IsSpinnerGridVisible
        {
            get => isSpinnerGridVisible;
            set
            {
                isSpinnerGridVisible = value;
                OnPropertyChanged(nameof(IsSpinnerGridVisible));
            }
        }

        /// <summary>
        /// Setting this property also rebuilds the line-number column, so load text through it
        /// rather than through the field.
        /// </summary>
        public string JsonConfiguration
        {
            get => jsonConfiguration;
            set
            {
                jsonConfiguration = value;
                OnPropertyChanged(nameof(JsonConfiguration));

                // update the JsonConfigurationLineNumbers
                var lineCount = "1";
                if (!string.IsNullOrEmpty(jsonConfiguration))
                {
                    // "\r\n", a bare "\n" and a bare "\r" each count as a break, as in the editor.
                    // Example: "{\r\n  \"a\": 1\n}" gives "1\r\n2\r\n3"; null or empty gives "1".
                    var lines = jsonConfiguration.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
                    for (var i = 0; i < lines.Length; i++)
                    {
                        lines[i] = (i + 1).ToString();
                    }

                    lineCount = string.Join(Environment.NewLine, lines);
                }

                JsonConfigurationLineNumbers = lineCount;
            }
        }

        /// <summary>
        /// This property contains a string, which has as many lines as the string in <see cref="JsonConfiguration"/>.
        /// </summary>
        public string JsonConfigurationLineNumbers
        {
            get => jsonConfigurationLineNumbers;
            set
            {
                jsonConfigurationLineNumbers = value;
                OnPropertyChanged(nameof(JsonConfigurationLineNumbers));
            }
        }

        public int ProgressPercentage
        {
            get => progressPercentage;
            set
            {
                progressPercentage = value;
                OnPropertyChanged(nameof(ProgressPercentage));
            }
        }
        public bool WriteLog
        {
            get => writeLog;
            set
            {
                writeLog = value;
                OnPropertyChanged(nameof(WriteLog));
            }
        }

        #endregion


        /// <summary>
        /// Initializes a new instance of the <see cref="MainViewModel"/> class.
        /// </summary>
        public MainViewModel()
        {
            InitializeCommands();
            // This writes the field, so no change notification is raised and the line numbers are
            // not computed here.
            jsonConfiguration = "";
        }

        #region private methods

        /// <summary>
        /// Cancels the process.
        /// </summary>
        private void CancelProcess()
        {
            // The method does nothing when no run is active or when cancellation has already been
            // requested.
            if (cancellationTokenSource == null || cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Creates a configuration exporter, so the configuration can be exported from device to file.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token to inject in the new processor.</param>
        /// <returns>A new instance of the configuration exporter.</returns>
        private Processor CreateConfigurationExporter(CancellationToken cancellationToken)
        {
            // The exporter writes into memory; ReadJsonConfiguration reads that stream back once
            // the run has succeeded.
            return new Processors.ModbusGateway716.ConfigurationExporter(new DeviceService(DataStore.Device), new MemoryStream(), cancellationToken);
        }

        /// <summary>
        /// Creates a configuration importer, so the configuration can be exported from a file to the device.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token to inject in the new processor.</param>
        /// <returns>A new instance of the configuration importer.</returns>
        private Processor CreateConfigurationImporter(CancellationToken cancellationToken)
        {
            // The current text is encoded to UTF-8 when the importer is created, so later edits do
            // not affect a running import.
            return new Processors.ModbusGateway716.ConfigurationImporter(new DeviceService(DataStore.Device),
                new MemoryStream(Encoding.UTF8.GetBytes(JsonConfiguration)), cancellationToken);
        }

        /// <summary>
        /// Creates a parameter exporter, so the parameters can be exported from device to a CSV file.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token to inject in the new processor.</param>
        /// <returns>A new instance of the parameter exporter.</returns>
        private Processor CreateParameterExporter(CancellationToken cancellationToken)
        {
            // This returns null when the user cancels the dialog; ExecuteProcessor treats that as
            // an abort with no spinner and no message.
            ParameterExporter processor = null;

            var saveDialog = new SaveFileDialog
            {
                Filter = "CSV|*.csv",
                DefaultExt = ".csv",
                AddExtension = true,
                CheckPathExists = true
            };


            if (saveDialog.ShowDialog(DataStore.EtsOwnerWindow) == true)
            {
                // FileMode.Create truncates an existing file. FileShare.Read lets other programs
                // read the file while it is written. The stream is handed to the processor.
                var stream = new FileStream(saveDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.Read);
                processor = new ParameterExporter(new DeviceService(DataStore.Device), stream,
                    Common.OffsetSettings, cancellationToken);
            }

            return processor;
        }

        /// <summary>
        /// Creates a Standard mapping exporter, so the .NET objects of the original standard mapping can be exported to an XML file.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token to inject in the new processor.</param>
        /// <returns>A new instance of the standard mapping exporter.</returns>
        private Processor CreateStandardMappingExporter(CancellationToken cancellationToken)
        {
            // This returns null when the dialog is cancelled, in the same way as
            // CreateParameterExporter.
            StandardMappingExporter processor = null;
            var saveDialog = new SaveFileDialog
            {
                Filter = "XML|*.xml",
                DefaultExt = ".xml",
                AddExtension = true,
                CheckPathExists = true
            };

            if (saveDialog.ShowDialog(DataStore.EtsOwnerWindow) == true)
            {
                var stream = new FileStream(saveDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.Read);
                processor = new StandardMappingExporter(new DeviceService(DataStore.Device), stream,
                    Common.OffsetSettings, cancellationToken);
            }

            return processor;
        }

        /// <summary>
        /// Executes the creation of processor, runs it asynchronously in a Task and catches expections and sets the GUI status before and after execution.
        /// </summary>
        /// <param name="createProcessorMethod">The method pointer to the method, that creates the processor.</param>
        /// <param name="executionCompletedMethod">The execution completed method used to process the content of the written processor stream (MemoryStream).</param>
        /// <returns>An async task.</returns>
        /// <exception cref="ArgumentNullException">Create processor method.</exception>
        private async Task ExecuteProcessor(Func<CancellationToken, Processor> createProcessorMethod,
            Action<Processor> executionCompletedMethod = null)
        {

            // prepare processing details
            cancellationTokenSource = new CancellationTokenSource(); // create a new cancel token because you should not reuse them
            // The processor is declared outside the try block so the finally block can unsubscribe
            // and dispose it, whatever path the run takes.
            Processor processor = null;
            try
            {
                // Creation runs before the first await, on the caller's thread, which is where the
                // file dialogs open.
                processor = createProcessorMethod(cancellationTokenSource.Token);
                if (processor == null)
                {
                    // Debug Processors return null if exporting is aborted.
                    return;
                }

                // Progress is reset before the spinner becomes visible, so a previous run's value
                // never shows.
                ProgressPercentage = 0;
                IsSpinnerGridVisible = true;
                // DateTime.Now is formatted with the current culture, so the logger name depends
                // on regional settings.
                logger = new Logger($"{processor.GetType().FullName}_{DateTime.Now}");
                // The handler is subscribed before Execute starts, so the earliest progress events
                // reach the progress bar and the log.
                processor.ProgressChanged += ProcessorProgressChangedEventHandler;
                // Execute runs on the thread pool. The token given to Task.Run only stops a start
                // that has not happened yet; stopping a run in progress depends on the processor
                // checking the token it was given.
                await Task.Run(() => processor.Execute(), cancellationTokenSource.Token);
                // The completion callback runs only when Execute returned without throwing.
                executionCompletedMethod?.Invoke(processor);
            }
            catch (OperationCanceledException)
            {
                // A cancellation is only logged, and no message box is shown.
                logger?.Warn(InternalLogMessages.ExecutionCancelled);
            }
            catch (Exception ex)
            {
                logger?.Error(InternalLogMessages.ProcessingError, ex);
                var message = Strings.ProcessingError + Environment.NewLine;
                // For an ExecuteException, the path of the item that caused the failure is added
                // to the message.
                if (ex is ExecuteException executeException)
                {
                    message += Environment.NewLine
                            + string.Format(Strings.PathOfCausingItem, executeException.ItemPath) +
                               Environment.NewLine;
                }

                var details = "";

                // IsDebugModeActive is always false, so the else branch is the one that runs.
                if (IsDebugModeActive)
                {
                   details = Environment.NewLine + ex.ToString();
                }
                else
                {
                    // This lists one "- message" line per exception, from outermost to innermost.
                    // Example: an outer "A" wrapping an inner "B" gives "\n- A\n- B".
                    var exception = ex;
                    while (exception != null)
                    {
                        details += Environment.NewLine + "- " + exception.Message;
                        exception = exception.InnerException;
                    }
                }

                message += Environment.NewLine + Strings.ErrorDetails + details;

                MessagePresenter.Error(message);

            }
            finally
            {
                // whatever happens, the spinner must be hidden
                DataStore.EtsOwnerWindow.Dispatcher.Invoke(() => { IsSpinnerGridVisible = false; });

                // cleanup.
                if (processor != null)
                {
                    // The handler is removed before disposal, so a late event cannot reach this
                    // view model.
                    processor.ProgressChanged -= ProcessorProgressChangedEventHandler;
                    processor.Dispose();
                }

                if (cancellationTokenSource != null)
                {
                    cancellationTokenSource.Dispose();
                    // Resetting the field to null makes CancelProcess a no-op until the next run
                    // starts.
                    cancellationTokenSource = null;
                }
            }
        }

        /// <summary>
        /// Exports the configuration as JSON to a configuration file.
        /// </summary>
        private void ExportJsonToFile()
        {
            var saveDialog = new SaveFileDialog
            {
                Filter = Strings.FileFilter,
                DefaultExt = ".wz716",
                AddExtension = true,
                CheckPathExists = true
            };

            if (saveDialog.ShowDialog(DataStore.EtsOwnerWindow) == true)
            {
                // Encoding.UTF8 writes a byte order mark, and an existing file is overwritten. IO
                // exceptions are not caught here.
                File.WriteAllText(saveDialog.FileName, jsonConfiguration, Encoding.UTF8);
                MessagePresenter.Info(Strings.FileSaved);
            }
        }

        /// <summary>
        /// Imports the configuration from a JSON configuration file.
        /// </summary>
        private void ImportJsonFromFile()
        {
            var openDialog = new OpenFileDialog
            {
                CheckFileExists = true,
                CheckPathExists = true,
                DefaultExt = ".wz716",
                Multiselect = false,
                Filter = Strings.FileFilter
            };

            if (openDialog.ShowDialog(DataStore.EtsOwnerWindow) == true)
            {
                // Assigning through the property updates the binding and the line numbers.
                // ReadAllText honours a byte order mark if the file has one.
                JsonConfiguration = File.ReadAllText(openDialog.FileName, Encoding.UTF8);
            }
        }

        /// <summary>
        /// Initializes the commands.
        /// </summary>
        private void InitializeCommands()
        {
            CancelProcessCommand = new BasicCommand(() => CancelProcess());

            CreateParameterExportCommand = new AsyncCommand(() => ExecuteProcessor(CreateParameterExporter,
                (processor) => MessagePresenter.Info(Strings.ParameterExportCompleted)));

            CreateStandardMappingCommand = new AsyncCommand(() => ExecuteProcessor(CreateStandardMappingExporter,
                (processor) => MessagePresenter.Info(Strings.StandardMappingCompleted)));

            ExportParametersToJsonCommand =
                new AsyncCommand(() => ExecuteProcessor(CreateConfigurationExporter, ReadJsonConfiguration));

            ExportJsonToFileCommand = new BasicCommand(() => ExportJsonToFile());
            ImportJsonFromFileCommand = new BasicCommand(() => ImportJsonFromFile());
            ImportParametersFromJsonCommand = new AsyncCommand(() =>
            {
                // Only an answer of No aborts; any other result continues with the import.
                if (MessagePresenter.Confirm(Strings.ImportParametersFromJsonConfirm) == System.Windows.MessageBoxResult.No)
                {
                    return Task.CompletedTask;
                }
                return ExecuteProcessor(CreateConfigurationImporter,
                    (processor) => MessagePresenter.Info(Strings.ImportCompleted));
            });
        }

        /// <summary>
        /// Handles the progress changed event of the processors sent by the write stream and reports it to the user via a progress bar.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ProgressChangedEventArgs"/> instance containing the event data.</param>
        private void ProcessorProgressChangedEventHandler(object sender, ProgressChangedEventArgs e)
        {
            // This handler can run on the processor's thread. Warning goes to Warn, Information
            // goes to Info, and every other level goes to Debug.
            if (writeLog)
            {
                if (e.InformationLevel == InformationLevel.Warning)
                {
                    logger?.Warn(e.Message);
                }
                else if (e.InformationLevel == InformationLevel.Information)
                {
                    logger?.Info(e.Message);
                }
                else
                {
                    logger?.Debug(e.Message);
                }
            }

            // Marshalling to the UI thread happens only when the value changes, which avoids a
            // dispatcher round trip for every event.
            if (e.ProgressPercentage != ProgressPercentage)
            {
                DataStore.EtsOwnerWindow.Dispatcher.Invoke(() => { ProgressPercentage = e.ProgressPercentage; });
            }
        }

        /// <summary>
        /// Reads the JSON configuration after it has been exported from device and set it to GUI.
        /// </summary>
        private void ReadJsonConfiguration(Processor processor)
        {
            // The exporter leaves the position at the end, so the stream must be rewound before
            // reading.
            processor.Stream.Seek(0, SeekOrigin.Begin);
            // Disposing the reader also closes processor.Stream, before ExecuteProcessor disposes
            // the processor.
            using (var reader = new StreamReader(processor.Stream, Encoding.UTF8))
            {
                JsonConfiguration = reader.ReadToEnd();
            }
        }

        #endregion

        #region private utility classes

        /// <summary>
        /// Used for internal log messages, which should not be written with engineering code.
        /// </summary>
        private static class InternalLogMessages
        {
            #region public constants

            /// <summary>
            /// The constant string for execution cancelled.
            /// </summary>
            public const string ExecutionCancelled = "Execution has been cancelled.";
            /// <summary>
            /// The constant string for processing error.
            /// </summary>
            public const string ProcessingError = "An error occured while executing the process:";

            #endregion
        }
        #endregion
    }
}
