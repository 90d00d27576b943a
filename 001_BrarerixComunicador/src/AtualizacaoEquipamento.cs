/*
 * Writes three data sets to a terminal in a fixed order: configuration, then users, then
 * fingerprints. For each set, a Context wrapping the matching strategy reads the file under
 * caminhoArquivo into one shared Paginas, and each page is then passed to the OnGravaAtualizacao
 * callback. When a progress window is used, the instance is handed to that window and the window's
 * result is returned. Each set's outcome is shown in the window row with the same index as the
 * file name. The first failure ends the run, so later sets are never attempted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarerix.Util;

namespace Brarerix.Comunicador
{
    /// <summary>
    /// One instance per terminal update; fProgressoAtualizacao is non-null only while the window is
    /// open, and every UI step in AtualizarEquipamento checks it, so the same loop also runs with
    /// no window.
    /// </summary>
    internal class AtualizacaoEquipamento
    {
        /// <summary>
        /// File names processed, in order; index i also selects row i of the window's
        /// ListaAtualizacao, so this order must match the rows added by
        /// ConfiguraFormularioAtualizacao.
        /// </summary>
        private List<string> listaArquivo;
        private string caminhoArquivo;
        ComunicadorObjetos comunicadorObjetos;
        private FProgressoAtualizacao fProgressoAtualizacao;
        /// <summary>
        /// Writes one page to the terminal with the page bytes, the Paginas command byte, the file
        /// name and a flag that is true only for page 0. A non-OK return aborts the whole update.
        /// </summary>
        internal GravarAtualizacao OnGravaAtualizacao;

        internal AtualizacaoEquipamento(ComunicadorObjetos comunicadorObjetos)
        {
            this.comunicadorObjetos = comunicadorObjetos;
            this.listaArquivo = new List<string>();
            this.listaArquivo.Add("Configuracao.ini");
            this.listaArquivo.Add("Usuarios.prv");
            this.listaArquivo.Add("Digitais.bin");
        }

        internal int IniciarAtualizacaoEquipamento(string caminhoArquivo, string numSerie, bool showForm = true)
        {
            // AtualizarEquipamento takes no path parameter and reads this field, so it is set
            // before either branch.
            this.caminhoArquivo = caminhoArquivo;

            if (showForm)
            {
                fProgressoAtualizacao = new FProgressoAtualizacao("Atualização", numSerie);
                ConfiguraFormularioAtualizacao(numSerie);
                int retorno = fProgressoAtualizacao.ShowModoAtualizacaoArquivos(this);
                // Cleared so that a later call with showForm false makes no UI updates and does
                // not touch a closed window.
                fProgressoAtualizacao = null;
                return retorno;
            }
            else
            {
                return AtualizarEquipamento();
            }
        }

        /// <summary>
        /// Returns RETORNO_OK when every set was written or skipped, the strategy's own code when
        /// reading a file fails, ERRO_ATUALIZACAO_EQUIPAMENTO when a page write fails, and ERRO for
        /// an empty list or a missing callback. Example: configuration writes 4 pages, users return
        /// SEM_ATUALIZACAO_EQUIPAMENTO, and fingerprints write 2 pages, so the result is 0.
        /// </summary>
        internal int AtualizarEquipamento()
        {
            // The same Paginas instance is passed to all three strategies; after each
            // AtualizarArquivo call, its QuantidadePaginas and ComandoDados are read for the set
            // just loaded.
            Paginas paginas = new Paginas();
            Context carregaArquivo = null;
            String nomeArquivo = "";
            int retorno = 0;

            if (this.listaArquivo.Count == 0)
            {
                return RetornoDefs.ERRO;
            }

            for (int i = 0; i < this.listaArquivo.Count; i++)
            {
                // Exact, case-sensitive name comparison selects the strategy for this file.
                if (this.listaArquivo[i] == "Configuracao.ini")
                {
                    carregaArquivo = new Context(new Configuracoes(), comunicadorObjetos);
                    comunicadorObjetos.LogEventos.AdicionarInformacao("Gravando as configurações do equipamento.");
                }

                if (this.listaArquivo[i] == "Usuarios.prv")
                {
                    carregaArquivo = new Context(new Usuarios(), comunicadorObjetos);
                    comunicadorObjetos.LogEventos.AdicionarInformacao("Gravando os usuários do equipamento.");
                }

                if (this.listaArquivo[i] == "Digitais.bin")
                {
                    carregaArquivo = new Context(new Digitais(), comunicadorObjetos);
                    comunicadorObjetos.LogEventos.AdicionarInformacao("Atualizando o banco de digitais no equipamento.");
                }

                if (carregaArquivo == null)
                {
                    comunicadorObjetos.LogEventos.AdicionarInformacao(string.Format("O arquivo {0} inválido.", this.listaArquivo[i]));
                    return RetornoDefs.ERRO;
                }

                nomeArquivo = this.listaArquivo[i];

                if (this.fProgressoAtualizacao != null)
                {
                    this.fProgressoAtualizacao.SetInfoAtualizacao(0, string.Format("Lendo as informações do arquivo de {0} ...", nomeArquivo));
                }

                // The strategy fills paginas from the path and file name, and its return code
                // decides whether this set is skipped, aborts the run, or is written.
                retorno = carregaArquivo.AtualizarArquivo(this.caminhoArquivo, this.listaArquivo[i], paginas);

                // Having no data for a set is not an error: the row is marked informational and
                // retorno is reset to 0, so a skipped last set still gives success.
                if (retorno == RetornoDefs.SEM_ATUALIZACAO_EQUIPAMENTO)
                {
                    if (this.fProgressoAtualizacao != null)
                    {
                        this.fProgressoAtualizacao.ListaAtualizacao[i].Mensagem = "Não há dados a serem atualizados.";
                        this.fProgressoAtualizacao.ListaAtualizacao[i].StatusAtualizacao = StatusAtualizacao.Informacao;
                        this.fProgressoAtualizacao.AtualizarLista();
                    }
                    retorno = 0;
                    continue;
                }
                else if (retorno != RetornoDefs.RETORNO_OK)
                {
                    if (this.fProgressoAtualizacao != null)
                    {
                        this.fProgressoAtualizacao.ListaAtualizacao[i].Mensagem = "Falha na verificação do arquivo.";
                        this.fProgressoAtualizacao.ListaAtualizacao[i].StatusAtualizacao = StatusAtualizacao.Erro;
                        this.fProgressoAtualizacao.AtualizarLista();
                    }

                    return retorno;
                }

                if (this.fProgressoAtualizacao != null)
                {
                    // Sizes the progress range to this set's page count, matching the j values
                    // reported in the write loop.
                    this.fProgressoAtualizacao.ConfiguraProgresso(paginas.QuantidadePaginas);
                }

                // A set with a nonzero command needs the write callback; without it the run ends
                // with ERRO before any page of this set is sent.
                if (paginas.ComandoDados != 0 && this.OnGravaAtualizacao == null)
                {
                    if (this.fProgressoAtualizacao != null)
                    {
                        this.fProgressoAtualizacao.SetInfoAtualizacao(this.listaArquivo.Count, "Falha na atualização, favor entrar em contato com o suporte técnico.");
                    }

                    return RetornoDefs.ERRO;
                }

                // Pages are sent in index order, and j == 0 marks the start of the set for the
                // callback. Example: with 3 pages, progress reports 0, 1 and 2, then 3 after the
                // loop.
                for (int j = 0; j < paginas.QuantidadePaginas; j++)
                {
                    if (this.fProgressoAtualizacao != null)
                    {
                        this.fProgressoAtualizacao.SetInfoAtualizacao(j, string.Format("Gravando as informações de {0} ...", nomeArquivo));
                    }

                    retorno = this.OnGravaAtualizacao(paginas[j].DadosPagina, paginas.ComandoDados, this.listaArquivo[i], j == 0);
                    if (retorno != RetornoDefs.RETORNO_OK)
                    {
                        if (this.fProgressoAtualizacao != null)
                        {
                            this.fProgressoAtualizacao.ListaAtualizacao[i].Mensagem = "Falha ao gravar dados.";
                            this.fProgressoAtualizacao.ListaAtualizacao[i].StatusAtualizacao = StatusAtualizacao.Erro;
                            this.fProgressoAtualizacao.AtualizarLista();
                        }

                        // The callback's own code is replaced here, and the remaining pages and
                        // sets are not sent.
                        return RetornoDefs.ERRO_ATUALIZACAO_EQUIPAMENTO;
                    }
                }

                if (this.fProgressoAtualizacao != null)
                {
                    this.fProgressoAtualizacao.ListaAtualizacao[i].StatusAtualizacao = StatusAtualizacao.Ok;
                    this.fProgressoAtualizacao.ListaAtualizacao[i].Mensagem = "Atualizado(a) com sucesso.";
                    this.fProgressoAtualizacao.AtualizarLista();
                    this.fProgressoAtualizacao.SetInfoAtualizacao(paginas.QuantidadePaginas, string.Format("{0} gravada com sucesso.", nomeArquivo));
                }
            }

            return retorno;
        }

        /// <summary>
        /// Adds one row per file in listaArquivo order; fProgressoAtualizacao must already exist,
        /// so this runs right after the window is created.
        /// </summary>
        internal void ConfiguraFormularioAtualizacao(string numSerie)
        {
            ItemAtualizacao item = new ItemAtualizacao();

            item.NomeItem = "Configuração";
            item.Mensagem = "";
            item.StatusAtualizacao = StatusAtualizacao.SemStatus;
            fProgressoAtualizacao.ListaAtualizacao.Add(item);

            item = new ItemAtualizacao();
            item.NomeItem = "Usuários";
            item.Mensagem = "";
            item.StatusAtualizacao = StatusAtualizacao.SemStatus;
            fProgressoAtualizacao.ListaAtualizacao.Add(item);

            item = new ItemAtualizacao();
            item.NomeItem = "Digitais";
            item.Mensagem = "";
            item.StatusAtualizacao = StatusAtualizacao.SemStatus;
            fProgressoAtualizacao.ListaAtualizacao.Add(item);
        }
    }
}
