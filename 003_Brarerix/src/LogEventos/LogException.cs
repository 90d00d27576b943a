/*
 * Defines an application exception for the logging area, created with or without a message.
 */
using System;

namespace Brarerix.LogEventos
{
    public class LogException : ApplicationException
    {
        public LogException()
        {
        }

        public LogException(string message)
            : base(message)
        {
        }
    }
}
