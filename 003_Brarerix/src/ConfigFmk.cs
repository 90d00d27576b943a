/*
 * Declares the callback that reports a failure as its exception type name plus message.
 */
using Brarerix.Net.Protocolo;

namespace Brarerix
{
    public delegate void ExcecaoDelegate(string classeExcecao, string msgExcecao);
}
