using System;
using GalraNo.Core.Logging;

namespace GalraNo.Core.ExceptionHandling
{
    /// <summary>Reports exceptions to the process log.</summary>
    public static class ExceptionHandler
    {
        /// <summary>
        /// Whether a desktop program would show the error to the user. Kept as a flag only: the
        /// server has no desktop, so errors always go to the log alone.
        /// </summary>
        public static bool ShowGUI { get; set; }

        /// <summary>Logs the exception (type, message, inner exceptions, stack) as an Error line.</summary>
        public static void HandleException(Exception exception)
        {
            if (exception != null)
            {
                Logger.Error(exception.ToString());
            }
        }
    }
}
