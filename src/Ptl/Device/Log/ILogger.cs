/*
 * Logging contract with enable switches for Information, Warning and Error but none for Debug;
 * Delete takes a cutoff date.
 */
using System;

namespace Ptl.Device.Log
{
    public interface ILogger
    {
        bool IsInformationEnabled { get; set; }

        bool IsWarningEnabled { get; set; }

        bool IsErrorEnabled { get; set; }

        void Write(string source, string message, LogLevel level);

        void Delete(DateTime expiryDate);
    }
}
