/*
 * Turns the [Configuracao] section of the update file into a single page for the device's
 * config-write command. Each key is looked up case-insensitively in the table, its value is
 * checked by Valor, and it is appended as id, length and value bytes. The first unknown key or
 * rejected value logs an error and returns ERRO_ARQUIVOINVALIDO without adding any page. A missing
 * file or an empty section leaves the page set empty and reports no update. SetcomunicadorObjetos
 * must be called before AtualizarArquivo, because errors are logged through those objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Brarerix.Comunicador
{
    /// <summary>
    /// Configuracao.ini: the [Configuracao] keys named after the ValorConfiguracaoMemoria groups,
    /// MENSAGEM1/MENSAGEM2 (16 characters) and TEMPOLIBERACAO (seconds). The page holds one entry
    /// per key present: key id, value length, value (a number byte, or the 16 ASCII characters).
    /// A key this list does not know or a value outside its group makes the file invalid (101).
    /// </summary>
    class Configuracoes : StrategyAtualizacao
    {
        internal const string SECAO = "Configuracao";
        /// <summary>
        /// Message values are padded with spaces to exactly this length; longer ones are rejected.
        /// </summary>
        internal const int TAMANHO_MENSAGEM = 16;

        /// <summary>Key, its id in the page and the values its group allows (null: a text).</summary>
        private static readonly object[][] chaves =
        {
            new object[] { "EXIGEBIOMETRIA", 1, new[] { ValorConfiguracaoMemoria.VALOR_NAO, ValorConfiguracaoMemoria.EXIGEBIO_LISTA, ValorConfiguracaoMemoria.EXIGEBIO_REMOTO } },
            new object[] { "SENTIDOENTRADA", 2, new[] { ValorConfiguracaoMemoria.SENTIDOENTRADA_HORARIO, ValorConfiguracaoMemoria.SENTIDOENTRADA_ANTIHORARIO } },
            new object[] { "LIBERARUSUARIOCADASTRADOS", 3, new[] { ValorConfiguracaoMemoria.LIBERARUSR_NAOCADASTRADOS, ValorConfiguracaoMemoria.LIBERARUSR_CADASTRADOS } },
            new object[] { "GRAVARREGISTRO", 4, new[] { ValorConfiguracaoMemoria.GRAVARREGISTRO_TODOS, ValorConfiguracaoMemoria.GRAVARREGISTRO_BLOQUEADOS, ValorConfiguracaoMemoria.GRAVARREGISTRO_LIBERADOS, ValorConfiguracaoMemoria.GRAVARREGISTRO_NAOGRAVAR } },
            new object[] { "MANTERBRACOLIBERADO", 5, new[] { ValorConfiguracaoMemoria.MANTERBRACOLIBERADO_DESATIVADO, ValorConfiguracaoMemoria.MANTERBRACOLIBERADO_ENTRADA, ValorConfiguracaoMemoria.MANTERBRACOLIBERADO_SAIDA, ValorConfiguracaoMemoria.MANTERBRACOLIBERADO_AMBOS } },
            new object[] { "MEMORIACHEIA", 6, new[] { ValorConfiguracaoMemoria.MEMORIACHEIA_NAOREGISTRAR, ValorConfiguracaoMemoria.MEMORIACHEIA_BLOQUEAR, ValorConfiguracaoMemoria.MEMORIACHEIA_SOBRESCREVER } },
            new object[] { "APOSTIMEOUT", 7, new[] { ValorConfiguracaoMemoria.APOSTIMEOUT_LIBERAR, ValorConfiguracaoMemoria.APOSTIMEOUT_BLOQUEAR } },
            new object[] { "TIPOLEITOR", 8, new[] { ValorConfiguracaoMemoria.TIPOLEITOR_INFRAVERMELHO, ValorConfiguracaoMemoria.TIPOLEITOR_PROXIMIDADE } },
            new object[] { "TIPOCODIGOCRACHA", 9, new[] { ValorConfiguracaoMemoria.TIPOCODIGOCRACHA_25, ValorConfiguracaoMemoria.TIPOCODIGOCRACHA_39, ValorConfiguracaoMemoria.TIPOCODIGOCRACHA_25C, ValorConfiguracaoMemoria.TIPOCODIGOCRACHA_ABA, ValorConfiguracaoMemoria.TIPOCODIGOCRACHA_WI } },
            new object[] { "DIGITOVERIFICADOR", 10, new[] { ValorConfiguracaoMemoria.DIGITOVERIFICADOR_MODULO10, ValorConfiguracaoMemoria.DIGITOVERIFICADOR_MODULO101, ValorConfiguracaoMemoria.DIGITOVERIFICADOR_MODULO11, ValorConfiguracaoMemoria.DIGITOVERIFICADOR_MODULO111 } },
            new object[] { "PERIFERICO", 11, new[] { ValorConfiguracaoMemoria.PERIFERICO_ENTRADASAIDA, ValorConfiguracaoMemoria.PERIFERICO_ENTRADA, ValorConfiguracaoMemoria.PERIFERICO_SAIDA, ValorConfiguracaoMemoria.PERIFERICO_SAIDAENTRADA, ValorConfiguracaoMemoria.PERIFERICO_AUTOMATICO, ValorConfiguracaoMemoria.PERIFERICO_PERGUNTA } },
            new object[] { "TEMPOLIBERACAO", 12, null },
            new object[] { "MENSAGEM1", 13, null },
            new object[] { "MENSAGEM2", 14, null },
        };

        private ComunicadorObjetos comunicadorObjetos;

        public void SetcomunicadorObjetos(ComunicadorObjetos comunicadorObjetos)
        {
            this.comunicadorObjetos = comunicadorObjetos;
        }

        public int AtualizarArquivo(string caminhoArquivo, string nomeArquivo, Paginas paginas)
        {
            // Iniciar runs before the file check. A call that finds no file therefore still leaves
            // the set cleared and bound to the config command, never holding pages from an earlier
            // strategy.
            paginas.Iniciar((byte)ComunicadorDefs.PROTO_WRITE_CONFIG);
            string arquivo = Path.Combine(caminhoArquivo, nomeArquivo);
            if (!File.Exists(arquivo))
                return RetornoDefs.SEM_ATUALIZACAO_EQUIPAMENTO;

            IniFile ini = new IniFile(arquivo);
            List<byte> pagina = new List<byte>();
            foreach (string chave in ini.Chaves(SECAO))
            {
                // An unknown key leaves definicao null, so it takes the same error path as a bad
                // value.
                object[] definicao = Array.Find(chaves, c => string.Equals((string)c[0], chave, StringComparison.OrdinalIgnoreCase));
                string valor = ini.LerValor(SECAO, chave);
                byte[] bytes = definicao == null ? null : Valor(definicao, valor);
                if (bytes == null)
                {
                    comunicadorObjetos.LogEventos.AdicionarErro(string.Format("{0}: valor inválido para {1} ({2}).", nomeArquivo, chave, valor));
                    return RetornoDefs.ERRO_ARQUIVOINVALIDO;
                }
                // Example: EXIGEBIOMETRIA with an allowed value adds three bytes (1, 1, value).
                // MENSAGEM1 adds 13, 16 and the 16 padded characters, 18 bytes in all.
                pagina.Add((byte)(int)definicao[1]);
                pagina.Add((byte)bytes.Length);
                pagina.AddRange(bytes);
            }

            if (pagina.Count == 0)
                return RetornoDefs.SEM_ATUALIZACAO_EQUIPAMENTO;
            // Every key goes into this one page, so its size grows with the number of keys
            // present.
            paginas.Adicionar(pagina.ToArray());
            return RetornoDefs.RETORNO_OK;
        }

        /// <summary>The value's bytes, or null when it is not one its key allows.</summary>
        private static byte[] Valor(object[] definicao, string valor)
        {
            string chave = (string)definicao[0];
            // Both MENSAGEM keys land here. "Ola" becomes "Ola" plus 13 spaces, and characters
            // outside ASCII are encoded as '?'.
            if (chave.StartsWith("MENSAGEM"))
                return valor.Length <= TAMANHO_MENSAGEM ? Encoding.ASCII.GetBytes(valor.PadRight(TAMANHO_MENSAGEM)) : null;

            int numero;
            if (!int.TryParse(valor, out numero))
                return null;
            // Only TEMPOLIBERACAO reaches this branch with no list, so it accepts 1 to 255
            // seconds; 0 or 300 return null.
            if (definicao[2] == null)
                return numero >= 1 && numero <= 255 ? new[] { (byte)numero } : null;
            // Any other value must be one of its group's listed values, and is sent as its low
            // byte.
            return Array.IndexOf((int[])definicao[2], numero) >= 0 ? new[] { (byte)numero } : null;
        }
    }
}
