/*
 * Builds the Access connection string from the executable's folder and serializes a UsuariosBio
 * list into one binary .eng buffer. The buffer is a 20-byte little-endian header, then one 16-byte
 * record per user, each followed directly by that user's raw template bytes. GravarArquivoUsuarios
 * writes the buffer in a single call and reports any exception by showing its text and returning
 * false. GravarArquivo writes any other byte array unchanged.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace GerenciadorDigitais
{
    public class GerenciadorDigitaisUtil
    {
        /// <summary>
        /// Função que retona a string de conexão com o Access.
        /// </summary>
        /// <returns>Conexão com o access.</returns>
        public string RetornaStringConexao()
        {
            // The database must sit in the executable's own folder under this exact file name, or
            // the connection string points at a missing file.
            return "Data Source=" + Path.GetDirectoryName(Application.ExecutablePath) + "\\BancoDigitais.mdb";
        }
        /// <summary>
        /// Grava o arquivo .eng com as informações dos usuários.
        /// </summary>
        /// <param name="arquivoDestino">Arquivo .eng para ser gravado.</param>
        /// <param name="usuariosBio">Classe de dados com as digitais para serem gravadas no .eng</param>
        public bool GravarArquivoUsuarios(FileStream arquivoDestino, UsuariosBio usuariosBio)
        {
            int tamanho, i;
            byte[] dados = null;

            try
            {
                // With no templates or a zero template size nothing is built: dados stays null, so
                // the Write below throws into the catch and the method returns false.
                if (usuariosBio.QuantidadeTemplatesListaUsr > 0 && usuariosBio.TamanhoTemplate > 0)
                {
                    // Payload size is the template bytes plus a 16-byte record per user. For
                    // example, 2 users and 3 templates of 400 bytes give 3*400 + 16*2 = 1232, and
                    // the array adds the 20 header bytes for 1252.
                    tamanho = usuariosBio.QuantidadeTemplatesListaUsr * usuariosBio.TamanhoTemplate + 16 * usuariosBio.QuantidadeUsuarios;
                    dados = new byte[tamanho + 20];

                    int j = 0;
                    // Four fixed signature bytes open the header, followed by four 32-bit
                    // little-endian fields: user count, template count, template size and payload
                    // size.
                    dados[j++] = 0x4F; // Assinatura
                    dados[j++] = 0x3F;
                    dados[j++] = 0x2F;
                    dados[j++] = 0x1F;
                    dados[j++] = (byte)(usuariosBio.QuantidadeUsuarios & 0xFF);
                    dados[j++] = (byte)((usuariosBio.QuantidadeUsuarios >> 8) & 0xFF);
                    dados[j++] = (byte)((usuariosBio.QuantidadeUsuarios >> 16) & 0xFF);
                    dados[j++] = (byte)((usuariosBio.QuantidadeUsuarios >> 24) & 0xFF);
                    dados[j++] = (byte)(usuariosBio.QuantidadeTemplatesListaUsr & 0xFF);
                    dados[j++] = (byte)((usuariosBio.QuantidadeTemplatesListaUsr >> 8) & 0xFF);
                    dados[j++] = (byte)((usuariosBio.QuantidadeTemplatesListaUsr >> 16) & 0xFF);
                    dados[j++] = (byte)((usuariosBio.QuantidadeTemplatesListaUsr >> 24) & 0xFF);
                    dados[j++] = (byte)(usuariosBio.TamanhoTemplate & 0xFF);
                    dados[j++] = (byte)((usuariosBio.TamanhoTemplate >> 8) & 0xFF);
                    dados[j++] = (byte)((usuariosBio.TamanhoTemplate >> 16) & 0xFF);
                    dados[j++] = (byte)((usuariosBio.TamanhoTemplate >> 24) & 0xFF);
                    dados[j++] = (byte)(tamanho & 0xFF);
                    dados[j++] = (byte)((tamanho >> 8) & 0xFF);
                    dados[j++] = (byte)((tamanho >> 16) & 0xFF);
                    dados[j++] = (byte)((tamanho >> 24) & 0xFF);

                    for (int y = 0; y < usuariosBio.QuantidadeUsuarios; y++)
                    {
                        // Per-user checksum is the plain sum of the template byte values in an
                        // int, written below as 4 little-endian bytes; bytes 0x10 and 0x20 give
                        // 48.
                        int acumulador = 0;
                        for (i = 0; i < usuariosBio[y].TemplatesData.Length; i++)
                        {
                            acumulador += usuariosBio[y].TemplatesData[i];
                        }
                        dados[j++] = (byte)(usuariosBio[y].UserID & 0xFF);
                        dados[j++] = (byte)((usuariosBio[y].UserID >> 8) & 0xFF);
                        dados[j++] = (byte)((usuariosBio[y].UserID >> 16) & 0xFF);
                        dados[j++] = (byte)((usuariosBio[y].UserID >> 24) & 0xFF);
                        // AdminLevel and SecurityLevel are bytes, so the high byte of each 2-byte
                        // field is always zero.
                        dados[j++] = (byte)(usuariosBio[y].AdminLevel & 0xFF);
                        dados[j++] = (byte)((usuariosBio[y].AdminLevel >> 8) & 0xFF);
                        dados[j++] = (byte)(usuariosBio[y].SecurityLevel & 0xFF);
                        dados[j++] = (byte)((usuariosBio[y].SecurityLevel >> 8) & 0xFF);
                        // Only the low byte of NumOfTemplates is kept, and three zero bytes pad
                        // the record to 16 bytes.
                        dados[j++] = (byte)usuariosBio[y].NumOfTemplates;
                        dados[j++] = 0;
                        dados[j++] = 0;
                        dados[j++] = 0;
                        dados[j++] = (byte)(acumulador & 0xFF);
                        dados[j++] = (byte)((acumulador >> 8) & 0xFF);
                        dados[j++] = (byte)((acumulador >> 16) & 0xFF);
                        dados[j++] = (byte)((acumulador >> 24) & 0xFF);

                        // The template bytes follow the record directly, so after this step j
                        // points at the start of the next user's record.
                        Array.Copy(usuariosBio[y].TemplatesData, 0, dados, j, usuariosBio[y].TemplatesData.Length);
                        j += usuariosBio[y].TemplatesData.Length;
                    }
                }

                arquivoDestino.Write(dados, 0, dados.Length);
            }
            catch (Exception erro)
            {
                // Errors, including a user whose TemplatesData is null, are shown in a message box
                // rather than rethrown.
                MessageBox.Show(erro.Message);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Grava o arquivo binário, diferenciado do .eng.
        /// </summary>
        /// <param name="arquivoDestino">Arquivo para ser gravado.</param>
        /// <param name="arrayByte">Byte a ser gravado.</param>
        public void GravarArquivo(FileStream arquivoDestino, byte[] arrayByte)
        {
            // Unlike GravarArquivoUsuarios, this adds no header or records and catches nothing, so
            // I/O errors reach the caller.
            arquivoDestino.Write(arrayByte, 0, arrayByte.Length);
        }

    }
}
