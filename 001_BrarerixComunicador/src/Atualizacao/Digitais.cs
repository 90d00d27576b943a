/*
 * Checks the header of the fingerprint backup file, then sends the file unchanged, header
 * included, as consecutive pages for the fingerprint-write command. A missing file, or one with
 * zero users, reports no update. A bad header logs an error and reports an invalid file.
 */
using System;
using System.IO;

namespace Brarerix.Comunicador
{
    /// <summary>
    /// Digitais.bin: a Suprema backup (GerenciadorDigitaisUtil.GravarArquivoUsuarios layout, signature
    /// BiometriaDefs.MAGIC_NUMBER). It goes to the device as it is, in pages of TAMANHO_PAGINA bytes;
    /// a file whose signature or sizes do not match is invalid.
    /// </summary>
    class Digitais : StrategyAtualizacao
    {
        internal const int TAMANHO_PAGINA = 256;
        private ComunicadorObjetos comunicadorObjetos;

        public void SetcomunicadorObjetos(ComunicadorObjetos comunicadorObjetos)
        {
            this.comunicadorObjetos = comunicadorObjetos;
        }

        public int AtualizarArquivo(string caminhoArquivo, string nomeArquivo, Paginas paginas)
        {
            paginas.Iniciar((byte)ComunicadorDefs.PROTO_WRITE_FINGERPRINTS);
            string arquivo = Path.Combine(caminhoArquivo, nomeArquivo);
            if (!File.Exists(arquivo))
                return RetornoDefs.SEM_ATUALIZACAO_EQUIPAMENTO;

            byte[] dados = File.ReadAllBytes(arquivo);
            // Header checks: at least 20 bytes, the signature at offset 0, and the int at offset
            // 16 equal to the number of bytes after the 20-byte header.
            if (dados.Length < 20 || BitConverter.ToInt32(dados, 0) != BiometriaDefs.MAGIC_NUMBER || BitConverter.ToInt32(dados, 16) != dados.Length - 20)
            {
                comunicadorObjetos.LogEventos.AdicionarErro(string.Format("{0}: arquivo de digitais inválido.", nomeArquivo));
                return RetornoDefs.ERRO_ARQUIVOINVALIDO;
            }
            // Offset 4 holds the user count, so a valid backup with no users is not sent.
            if (BitConverter.ToInt32(dados, 4) == 0)
                return RetornoDefs.SEM_ATUALIZACAO_EQUIPAMENTO;

            // Example: a 600-byte file gives pages of 256, 256 and 88 bytes.
            for (int inicio = 0; inicio < dados.Length; inicio += TAMANHO_PAGINA)
            {
                byte[] pagina = new byte[Math.Min(TAMANHO_PAGINA, dados.Length - inicio)];
                Array.Copy(dados, inicio, pagina, 0, pagina.Length);
                paginas.Adicionar(pagina);
            }
            return RetornoDefs.RETORNO_OK;
        }
    }
}
