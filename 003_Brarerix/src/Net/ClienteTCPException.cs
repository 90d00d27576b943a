/*
 * ApplicationException subtype with parameterless and message constructors, so callers can catch
 * these errors separately.
 */
using System;

namespace Brarerix.Net
{
    public class ClienteTCPException :
        System.ApplicationException
    {
        public ClienteTCPException()
            : base()
        {
        }


        public ClienteTCPException(string message) : base(message)
        {
        }
    }
}
