/*
 * Converts a card list file into pages for the user-write command. Cards are packed as they are
 * read, a page is flushed every 32 cards, and the last partial page is added at the end. The first
 * bad line logs an error and returns an invalid-file code, though pages already added stay in the
 * set. A missing file, or one with only blank lines, reports no update.
 */
using System.Collections.Generic;
using System.IO;
using Brarerix.Util;

namespace Brarerix.Comunicador
{
    /// <summary>
    /// Usuarios.prv: one card number per line (blank lines skipped). Each page holds up to
    /// CARTOES_POR_PAGINA cards as 8 BCD bytes; a line that is not a number makes the file invalid.
    /// </summary>
    class Usuarios : StrategyAtualizacao
    {
        internal const int CARTOES_POR_PAGINA = 32;
        private ComunicadorObjetos comunicadorObjetos;

        public void SetcomunicadorObjetos(ComunicadorObjetos comunicadorObjetos)
        {
            this.comunicadorObjetos = comunicadorObjetos;
        }

        public int AtualizarArquivo(string caminhoArquivo, string nomeArquivo, Paginas paginas)
        {
            paginas.Iniciar((byte)ComunicadorDefs.PROTO_WRITE_USERS);
            string arquivo = Path.Combine(caminhoArquivo, nomeArquivo);
            if (!File.Exists(arquivo))
                return RetornoDefs.SEM_ATUALIZACAO_EQUIPAMENTO;

            List<byte> pagina = new List<byte>();
            foreach (string texto in File.ReadAllLines(arquivo))
            {
                string linha = texto.Trim();
                if (linha.Length == 0)
                    continue;
                long cartao;
                // NumberStyles.None rejects signs, inner spaces and separators. The 16-digit cap
                // matches the 8 bytes each card takes.
                if (linha.Length > 16 || !long.TryParse(linha, System.Globalization.NumberStyles.None, null, out cartao))
                {
                    comunicadorObjetos.LogEventos.AdicionarErro(string.Format("{0}: cartão inválido ({1}).", nomeArquivo, linha));
                    return RetornoDefs.ERRO_ARQUIVOINVALIDO;
                }
                pagina.AddRange(Conversor.InttoBcd(cartao, 8));
                // 32 cards × 8 bytes gives 256 bytes per page. For example, 70 cards give pages of
                // 32, 32 and 6 cards.
                if (pagina.Count == CARTOES_POR_PAGINA * 8)
                {
                    paginas.Adicionar(pagina.ToArray());
                    pagina.Clear();
                }
            }
            if (pagina.Count > 0)
                paginas.Adicionar(pagina.ToArray());
            return paginas.QuantidadePaginas > 0 ? RetornoDefs.RETORNO_OK : RetornoDefs.SEM_ATUALIZACAO_EQUIPAMENTO;
        }
    }
}
