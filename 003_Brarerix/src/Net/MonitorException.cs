/*
 * ApplicationException subtype that Monitor throws for an invalid log path and an unwritable log
 * file.
 */
using System;

namespace Brarerix.Net
{
    public class MonitorException : ApplicationException
    {
        public MonitorException()
            : base()
        {
        }
        public MonitorException(string message)
            : base(message)
        {
        }
    }
}
