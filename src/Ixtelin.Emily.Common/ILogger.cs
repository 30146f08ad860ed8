/*
 * Logging contract: both methods take a composite format string with its arguments.
 */
using System;

namespace Ixtelin.Emily.Common
{
    public interface ILogger
    {
        void Debug(string format, params object[] args);
        void Error(Exception ex, string format, params object[] args);
    }
}
