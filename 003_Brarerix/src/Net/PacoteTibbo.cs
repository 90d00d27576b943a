/*
 * Declares the reply codes and callbacks of the packet protocol, which reports a received packet
 * as protocol number plus data bytes.
 */
using Brarerix.Util;

namespace Brarerix.Net
{
    /// <summary>
    /// ProcessaByte maps any unrecognised reply byte to NAK.
    /// </summary>
    public enum PacoteRetornos : int
    {
        ACK,
        NAK,
        BSY,
        DNY
    }

    public delegate void PacoteRecebidoDelegate(short protocolo, byte[] dados);

    public delegate void PacoteRetornoRecebidoDelegate(PacoteRetornos retorno);

    public static class TibboRetorno
    {
        public const int RETORNO_OK = 0;
        public const int RETORNO_ERRO = 1;
        public const int RETORNO_BUSY = 2;
    }
}
