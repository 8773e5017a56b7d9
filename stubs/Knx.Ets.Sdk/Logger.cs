// A stand-in for the ETS SDK (the host program, which can't be had here): the host's log, which
// writes each line with its level and the logger's name to System.Diagnostics.Trace.
using System;
using System.Diagnostics;

namespace Knx.Ets.Sdk
{
    /// <summary>A named log.</summary>
    public class Logger
    {
        private readonly string name;

        /// <summary>Initializes a new instance of the <see cref="Logger"/> class.</summary>
        public Logger(string name)
        {
            this.name = name;
        }

        /// <summary>Writes a debug message.</summary>
        public void Debug(string message) => Write("DEBUG", message);

        /// <summary>Writes an information message.</summary>
        public void Info(string message) => Write("INFO", message);

        /// <summary>Writes a warning message.</summary>
        public void Warn(string message) => Write("WARN", message);

        /// <summary>Writes an error message and its exception.</summary>
        public void Error(string message, Exception exception) => Write("ERROR", message + Environment.NewLine + exception);

        private void Write(string level, string message)
        {
            Trace.WriteLine($"{level} {name}: {message}");
        }
    }
}
