#region USING

using System;
using System.Text;

#endregion

namespace Brarerix.Util
{
    /// <summary>
    /// Classe com regras de conversões de valores
    /// </summary>
    public static class Conversor
    {
        /// <summary>
        /// Converte o valor passado para bcd.
        /// </summary>
        /// <param name="valor">int com o valor a ser convertido.</param>
        /// <param name="bytes">Tamanho retornado pelo método.</param>
        public static byte[] InttoBcd(long valor, int bytes, bool menosSignificativoPrimeiro)
        {
            // Two decimal digits per byte; digits beyond 2 * bytes are dropped silently. Example:
            // 1234 with 2 bytes most-significant-first gives 0x12 0x34.
            byte[] valorBcd = new byte[bytes];
            int tmp = 0;

            if (menosSignificativoPrimeiro)
            {
                for (int i = 0; i < bytes; i++)
                {
                    // Negative values yield negative remainders and invalid nibbles; callers must
                    // pass non-negative values.
                    tmp = (int)(valor % 100);
                    valorBcd[i] = (byte)((tmp / 10) * 16 + tmp % 10);
                    valor /= 100;
                }
            }
            else
            {
                for (int i = bytes - 1; i >= 0; i--)
                {
                    tmp = (int)(valor % 100);
                    valorBcd[i] = (byte)((tmp / 10) * 16 + tmp % 10);
                    valor /= 100;
                }
            }

            return valorBcd;
        }

        /// <summary>
        /// Defaults to most-significant byte first.
        /// </summary>
        public static byte[] InttoBcd(long valor, int bytes)
        {
            return InttoBcd(valor, bytes, false);
        }

        /// <summary>
        /// Converte o valor passado para bcd.
        /// </summary>
        /// <param name="valor">int com o valor a ser convertido.</param>
        /// <param name="bytes">Tamanho retornado pelo método.</param>
        public static void InttoBcd(long valor, int bytes, byte[] dest, int destPos)
        {
            // Always most-significant-first; dest must hold bytes entries from destPos.
            byte[] tmp = InttoBcd(valor, bytes);
            Array.Copy(tmp, 0, dest, destPos, bytes);
        }

        /// <summary>
        /// Converte o valor passado informado para int
        /// </summary>
        public static long BcdToInt(byte[] bcdValue, bool menosSignificativoPrimeiro)
        {
            long resultado = 0;
            int temp = 0;

            // Reads at most 8 bytes, which is 16 digits and stays within long's range.
            int size = bcdValue.Length > 8 ? 8 : bcdValue.Length;

            if (!menosSignificativoPrimeiro)
            {
                for (int i = 0; i < size; i++)
                {
                    // Nibbles above 9 are not rejected; 0x1A decodes as 20.
                    temp = (bcdValue[i] / 16) * 10 + (bcdValue[i] & 0x0F);
                    resultado = resultado * 100 + temp;
                }
            }
            else
            {
                for (int i = size - 1; i >= 0; i--)
                {
                    temp = (bcdValue[i] / 16) * 10 + (bcdValue[i] & 0x0F);
                    resultado = resultado * 100 + temp;
                }
            }

            return resultado;
        }

        /// <summary>
        /// Converte o valor passado informado para int
        /// </summary>
        public static long BcdToInt(byte[] bcdValue)
        {
            return BcdToInt(bcdValue, false);
        }

        /// <summary>
        /// Single-byte decode, for example 0x45 becomes 45.
        /// </summary>
        public static byte BcdToInt(byte bcdValue)
        {
            return (byte)((bcdValue / 16) * 10 + (bcdValue & 0x0F));
        }

        public static string ConvertToHex(int valorInteiro)
        {
            return valorInteiro.ToString("X");
        }
        /// <summary>
        /// Converte um byte array em string em hexa: 00.01.0F.F1
        /// </summary>
        /// <param name="array">Dado a ser convertido em Hexa String</param>
        public static string ByteArrayToHexStr(byte[] array)
        {
            // An empty array returns an empty string, which also keeps the capacity below
            // non-negative.
            if (array.Length == 0) return "";

            // Each byte takes two hex characters plus a dot, minus the last dot: 3 bytes give
            // "00.01.0F".
            StringBuilder hexoString = new StringBuilder((array.Length * 3) - 1);
            for (int i = 0; i < (array.Length - 1); i++)
            {
                hexoString.AppendFormat("{0:X2}.", array[i]);
            }

            hexoString.AppendFormat("{0:X2}", array[array.Length - 1]);

            return hexoString.ToString();
        }
    }

}
