/*
 * Runs one networked device through its own ProtocoloDados link, held inside a ComunicadorObjetos,
 * and reports each operation's outcome as a RetornoDefs code. Conectar opens the link, logs in and
 * checks the device's memory layout, and only then sets status to Conectado. The other device
 * operations pass through Comando (one-byte answers mapped by CodigoRetorno) or Consulta (packet
 * answers), and both refuse to run unless status is Conectado. Link drops and packets the device
 * sends unasked arrive through the protocol's events, which the constructor wires up, and are
 * passed on as Comunicador events. Record collection asks for numbered blocks, decodes fixed
 * 22-byte BCD records into text lines and writes the whole file once at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Brarerix.Comunicador.ActiveX;
using Brarerix.Net;
using Brarerix.Util;

namespace Brarerix.Comunicador
{
    /// <summary>
    /// One turnstile of the list: its link (ProtocoloDados), its operations and the events it
    /// raises through the Comunicador. Every operation returns a RetornoDefs code.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class Equipamento : IEquipamento
    {
        /// <summary>Size of a collected record: NSR 4, date/time 6, card 8, type, source, direction, turned.</summary>
        private const int TAMANHO_REGISTRO = 22;
        /// <summary>
        /// Width of each display line in access packets; Texto cuts or pads every line to exactly
        /// this many bytes.
        /// </summary>
        private const int TAMANHO_TEXTO = 16;
        /// <summary>
        /// First byte of a collect request: this value asks for records not yet collected, and
        /// COLETA_PERIODO asks for a date range.
        /// </summary>
        private const byte COLETA_NAO_COLETADOS = 0;
        private const byte COLETA_PERIODO = 1;

        private readonly string numeroEquipamento;
        private readonly string ip;
        private readonly int porta;
        private readonly Comunicador comunicador;
        private readonly ComunicadorObjetos comunicadorObjetos;
        /// <summary>
        /// Volatile because both the public operations and the disconnect handler read and write
        /// it. Only the end of a successful Conectar sets it to Conectado.
        /// </summary>
        private volatile StatusEquipamento status = StatusEquipamento.Desconectado;
        /// <summary>
        /// Non-null while a biometric operation runs. It is read and written only under a lock on
        /// comunicadorObjetos, so each device runs at most one such operation at a time.
        /// </summary>
        private GerenciadorBiometrico gerenciadorBiometrico;

        internal Equipamento(string numeroEquipamento, string ip, int porta, Comunicador comunicador)
        {
            this.numeroEquipamento = numeroEquipamento;
            this.ip = ip;
            this.porta = porta;
            this.comunicador = comunicador;
            // Each device gets its own ProtocoloDados, so links and their events stay separate per
            // device.
            this.comunicadorObjetos = new ComunicadorObjetos(comunicador.Log, new ProtocoloDados());
            ProtocoloDados.Protocolo.OnDesconecta += TratarDesconexao;
            ProtocoloDados.Protocolo.OnRecebePacote += TratarPacote;
            // Exceptions from the protocol are forwarded as Comunicador exception events, carrying
            // the class name and the message.
            ProtocoloDados.Protocolo.OnExcecao += (classe, mensagem) => comunicador.RaiseExcecao(classe, mensagem);
        }

        public string Ip { get { return ip; } }
        public int Porta { get { return porta; } }
        public string NumeroEquipamento { get { return numeroEquipamento; } }
        public StatusEquipamento Status { get { return status; } }

        private ProtocoloDados ProtocoloDados { get { return comunicadorObjetos.ProtocoloDados; } }

        #region Conexão

        /// <summary>
        /// Connects and logs in: 32 already connected, 25 no link, 39 wrong password, 34 another
        /// PC logged in, 37 a layout this component does not know.
        /// </summary>
        public int Conectar(string senhaComunicacao)
        {
            // A second Conectar on a live link returns an error without touching the link.
            if (status == StatusEquipamento.Conectado)
                return RetornoDefs.ERRO_EQUIPAMENTO_CONECTADO;

            if (!ProtocoloDados.Conectar(ip, porta))
            {
                Log(string.Format("Não foi possível conectar em {0}:{1}.", ip, porta));
                return RetornoDefs.ERRO_CONECTAR_EQUIPAMENTO;
            }

            // Conectar calls ProtocoloDados directly rather than Comando, because status is not
            // Conectado yet. A null password is sent as an empty string, and a DNY answer (mapped
            // to NAOLOGADO) is reported as an invalid password.
            int retorno = CodigoRetorno(ProtocoloDados.Logar(senhaComunicacao ?? ""));
            if (retorno == RetornoDefs.ERRO_EQUIPAMENTO_NAOLOGADO)
                retorno = RetornoDefs.ERRO_EQUIPAMENTO_SENHAINVALIDA;

            byte[] info = null;
            if (retorno == RetornoDefs.RETORNO_OK)
            {
                // Bytes used from the answer: 0 and 1 are the firmware version, 2 is the memory
                // layout and 3 is the reader type. A null answer, or one shorter than 4 bytes,
                // counts as a timeout.
                info = ProtocoloDados.ObterInformacoes();
                if (info == null || info.Length < 4)
                    retorno = RetornoDefs.TIMEOUT;
                else if (info[2] != ValorConfiguracaoMemoria.LAYOUT_PADRAOEQUIPAMENTO)
                    retorno = RetornoDefs.ERRO_EQUIPAMENTO_LAYOUTNAOSUPORTADO;
            }

            // Any failure after the link opened closes it again, and status stays Desconectado, so
            // a later Conectar starts from scratch.
            if (retorno != RetornoDefs.RETORNO_OK)
            {
                ProtocoloDados.Desconectar();
                Log(string.Format("Conexão com o equipamento {0} recusada ({1}).", numeroEquipamento, retorno));
                return retorno;
            }

            comunicadorObjetos.TipoLeitorBio = (LeitorBio)info[3];
            // Set last, so Comando and Consulta accept calls only after the login and the layout
            // check have both passed.
            status = StatusEquipamento.Conectado;
            Log(string.Format("Equipamento {0} conectado (firmware {1}.{2}, leitor {3}).", numeroEquipamento, info[0], info[1], comunicadorObjetos.TipoLeitorBio));
            return RetornoDefs.RETORNO_OK;
        }

        public int Desconectar()
        {
            if (status != StatusEquipamento.Conectado)
                return RetornoDefs.ERRO_EQUIPAMENTO_NAOCONECTADO;

            // Cleared before the link closes. If closing fires OnDesconecta, TratarDesconexao then
            // sees Desconectado and raises nothing.
            status = StatusEquipamento.Desconectado;
            ProtocoloDados.Deslogar();
            ProtocoloDados.Desconectar();
            Log(string.Format("Equipamento {0} desconectado.", numeroEquipamento));
            return RetornoDefs.RETORNO_OK;
        }

        /// <summary>The device dropped the link (a disconnection asked for by the program raises nothing).</summary>
        private void TratarDesconexao()
        {
            // This check also limits the event to one per connection, since status is cleared on
            // the first call.
            if (status != StatusEquipamento.Conectado)
                return;
            status = StatusEquipamento.Desconectado;
            Log(string.Format("Conexão encerrada pelo equipamento {0}.", numeroEquipamento));
            comunicador.RaiseDesconecta(this);
        }

        #endregion

        #region Data e hora

        /// <summary>Sets the clock; 64 for a date or time that does not exist.</summary>
        public int AjustarDataHora(int dia, int mes, int ano, int hora, int minuto, int segundo)
        {
            DateTime dataHora;
            try
            {
                // A year below 100 is read as two digits, so 24 becomes 2024. An impossible date
                // such as 31/02 throws ArgumentException, which is returned as an invalid date.
                dataHora = new DateTime(ano < 100 ? 2000 + ano : ano, mes, dia, hora, minuto, segundo);
            }
            catch (ArgumentException)
            {
                return RetornoDefs.ERRO_DATAHORA_INVALIDA;
            }
            // The device keeps only two year digits, so only 2000 to 2099 can be stored; 1999 or
            // 2100 is rejected.
            if (dataHora.Year < 2000 || dataHora.Year > 2099)
                return RetornoDefs.ERRO_DATAHORA_INVALIDA;

            int retorno = Comando(ComunicadorDefs.PROTO_SET_CLOCK, DataHoraBcd(dataHora, true));
            // A NAK from the clock command is reported as an invalid date, not as an invalid
            // command.
            return retorno == RetornoDefs.ERRO_EQUIPAMENTO_COMANDOINVALIDO ? RetornoDefs.ERRO_DATAHORA_INVALIDA : retorno;
        }

        /// <summary>Reads the clock; the year comes as the device keeps it, two digits (24 for 2024).</summary>
        public int ObterDataHora(out int dia, out int mes, out int ano, out int hora, out int minuto, out int segundo)
        {
            // The out values stay zero on every failure path.
            dia = mes = ano = hora = minuto = segundo = 0;
            byte[] resposta;
            int retorno = Consulta(ComunicadorDefs.PROTO_GET_CLOCK, null, out resposta);
            if (retorno != RetornoDefs.RETORNO_OK)
                return retorno;
            if (resposta.Length < 6)
                return RetornoDefs.ERRO;

            // Answer bytes are, in order: day, month, two-digit year, hour, minute, second, one
            // BCD byte each.
            dia = Conversor.BcdToInt(resposta[0]);
            mes = Conversor.BcdToInt(resposta[1]);
            ano = Conversor.BcdToInt(resposta[2]);
            hora = Conversor.BcdToInt(resposta[3]);
            minuto = Conversor.BcdToInt(resposta[4]);
            segundo = Conversor.BcdToInt(resposta[5]);
            return RetornoDefs.RETORNO_OK;
        }

        #endregion

        #region Acesso

        public int ResponderSolicitacaoAcesso(int acaoAcesso, int exigeBiometria, string textolinha1, string textolinha2, int tempoLiberacao)
        {
            byte[] dados = new byte[3 + 2 * TAMANHO_TEXTO];
            dados[0] = (byte)acaoAcesso;
            dados[1] = (byte)exigeBiometria;
            Texto(textolinha1, dados, 2);
            Texto(textolinha2, dados, 2 + TAMANHO_TEXTO);
            dados[dados.Length - 1] = (byte)tempoLiberacao;
            int retorno = Comando(ComunicadorDefs.PROTO_ACCESS_ANSWER, dados);
            Log(string.Format("Resposta de acesso ao equipamento {0}: ação {1}, biometria {2} ({3}).", numeroEquipamento, acaoAcesso, exigeBiometria, retorno));
            return retorno;
        }

        public int LiberarAcesso(int acaoAcesso, string textolinha1, string textolinha2, int tempoLiberacao)
        {
            byte[] dados = new byte[2 + 2 * TAMANHO_TEXTO];
            dados[0] = (byte)acaoAcesso;
            Texto(textolinha1, dados, 1);
            Texto(textolinha2, dados, 1 + TAMANHO_TEXTO);
            dados[dados.Length - 1] = (byte)tempoLiberacao;
            int retorno = Comando(ComunicadorDefs.PROTO_RELEASE, dados);
            Log(string.Format("Liberação de acesso no equipamento {0}: ação {1} ({2}).", numeroEquipamento, acaoAcesso, retorno));
            return retorno;
        }

        /// <summary>Packets the device sends by itself: access requests and access status.</summary>
        private void TratarPacote(short proto, byte[] dados)
        {
            try
            {
                // Request layout: card BCD at 0..7, two raw bytes at 8 and 9 passed straight to
                // the event, date/time BCD at 10..15, master card BCD at 16..23, and a template
                // from 24 on. Shorter packets and other protos are ignored.
                if (proto == ComunicadorDefs.PROTO_ACCESS_REQUEST && dados.Length >= 24)
                {
                    // The card is turned into a number and then decimal text, so leading zeros are
                    // dropped.
                    string cracha = Conversor.BcdToInt(Parte(dados, 0, 8)).ToString();
                    // An unreadable date reaches the event as an empty string.
                    DateTime? dataHora = LerDataHoraBcd(dados, 10, true);
                    // A master value of zero means none and is sent as an empty string.
                    long mestre = Conversor.BcdToInt(Parte(dados, 16, 8));
                    // The template is empty when the packet is exactly 24 bytes long.
                    byte[] template = Parte(dados, 24, dados.Length - 24);
                    Log(string.Format("Solicitação de acesso no equipamento {0}: crachá {1}.", numeroEquipamento, cracha));
                    comunicador.RaiseSolicitarAcesso(this, cracha, dados[8], dados[9],
                        dataHora.HasValue ? dataHora.Value.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture) : "",
                        mestre == 0 ? "" : mestre.ToString(), template);
                }
                else if (proto == ComunicadorDefs.PROTO_ACCESS_STATUS && dados.Length >= 1)
                {
                    Log(string.Format("Status de acesso no equipamento {0}: {1}.", numeroEquipamento, dados[0]));
                    comunicador.RaiseStatusAcesso(this, dados[0]);
                }
            }
            catch (Exception ex)
            {
                // Any exception in the handler becomes an exception event instead of leaving the
                // handler.
                comunicador.RaiseExcecao(ex.GetType().FullName, ex.Message);
            }
        }

        #endregion

        #region Coleta de registros

        /// <summary>
        /// Writes the records not collected before to the file (one line per record); an empty
        /// file name gets Registros_&lt;número&gt;_&lt;data&gt;.txt.
        /// </summary>
        public int ColetarRegistros(string localArmazenamentoArquivo, string nomeArquivo, bool exibeFormulario = true)
        {
            // The filter is left as constructed; Coletar sends COLETA_NAO_COLETADOS whenever
            // Habilitado is false.
            FiltroColeta filtro = new FiltroColeta();
            return ExecutarColeta(localArmazenamentoArquivo, nomeArquivo, filtro, exibeFormulario, "Coleta", Linha);
        }

        /// <summary>Writes the records of a date range to the file (145/146 for an invalid start/end).</summary>
        public int RecuperarRegistros(string localArmazenamentoArquivo, string nomeArquivo,
                                      int anoInicial, int mesInicial, int diaInicial,
                                      int anoFinal, int mesFinal, int diaFinal, bool exibeFormulario = true)
        {
            FiltroColeta filtro = new FiltroColeta();
            filtro.Habilitado = true;
            try
            {
                // Two-digit years become 20xx, as in AjustarDataHora. Only the date matters,
                // because DataHoraBcd sends just day, month and year for the filter.
                filtro.Inicio = new DateTime(anoInicial < 100 ? 2000 + anoInicial : anoInicial, mesInicial, diaInicial);
            }
            catch (ArgumentException)
            {
                return RetornoDefs.RET_COLETA_PERIODO_INICIO_INVALIDO;
            }
            try
            {
                filtro.Fim = new DateTime(anoFinal < 100 ? 2000 + anoFinal : anoFinal, mesFinal, diaFinal);
            }
            catch (ArgumentException)
            {
                return RetornoDefs.RET_COLETA_PERIODO_FINAL_INVALIDO;
            }
            // Start and end may be the same day; only an end before the start is refused.
            if (filtro.Fim < filtro.Inicio)
                return RetornoDefs.RET_COLETA_PERIODO_FINAL_INVALIDO;

            return ExecutarColeta(localArmazenamentoArquivo, nomeArquivo, filtro, exibeFormulario, "Recuperação", Linha);
        }

        /// <summary>EspelhoMT_&lt;número&gt;.txt in the folder: one AFD type-3 line per stored record.</summary>
        public int GerarEspelhoMT(string localArmazenamentoArquivo, bool exibeFormulario)
        {
            FiltroColeta filtro = new FiltroColeta();
            filtro.Habilitado = true;
            // This range covers every date a two-digit BCD year can express, so all stored records
            // are asked for.
            filtro.Inicio = new DateTime(2000, 1, 1);
            filtro.Fim = new DateTime(2099, 12, 31);
            return ExecutarColeta(localArmazenamentoArquivo, "EspelhoMT_" + numeroEquipamento + ".txt", filtro, exibeFormulario, "Espelho MT", LinhaEspelhoMT);
        }

        public int FormatarEquipamento()
        {
            int retorno = Comando(ComunicadorDefs.PROTO_FORMAT, null);
            Log(string.Format("Formatação da memória do equipamento {0} ({1}).", numeroEquipamento, retorno));
            return retorno;
        }

        private static string Linha(uint nsr, RegistroAcesso r)
        {
            // Example: NSR 12, 05/03/2024 08:15:00, card 1234 gives
            // "12;05/03/2024;08:15:00;1234;", followed by type, source, direction and turned.
            return string.Format(CultureInfo.InvariantCulture, "{0};{1:dd/MM/yyyy};{1:HH:mm:ss};{2};{3};{4};{5};{6}",
                nsr, r.DataHora, r.Cracha, r.TipoRegistro, r.FonteRegistro, r.Sentido, r.Giro);
        }

        private static string LinhaEspelhoMT(uint nsr, RegistroAcesso r)
        {
            // Example: NSR 12, 05/03/2024 08:15, card 1234 gives 000000012 3 050320240815
            // 000000001234 with no spaces. PadLeft does not shorten a card longer than 12 digits.
            return string.Format(CultureInfo.InvariantCulture, "{0:D9}3{1:ddMMyyyyHHmm}{2}", nsr, r.DataHora, r.Cracha.PadLeft(12, '0'));
        }

        private int ExecutarColeta(string local, string nomeArquivo, FiltroColeta filtro, bool exibeFormulario, string titulo, Func<uint, RegistroAcesso, string> formatar)
        {
            if (status != StatusEquipamento.Conectado)
                return RetornoDefs.ERRO_EQUIPAMENTO_NAOCONECTADO;
            if (!PastaExiste(local))
                return RetornoDefs.ERRO_USR_ARQUIVODIRINEXISTENTE;
            // The default name uses the local clock, so each run gets a new file name down to the
            // second.
            if (string.IsNullOrEmpty(nomeArquivo))
                nomeArquivo = string.Format("Registros_{0}_{1:yyyyMMdd_HHmmss}.txt", numeroEquipamento, DateTime.Now);

            // Without the progress window, collection runs on the caller's thread and its code is
            // returned directly.
            if (!exibeFormulario)
                return Coletar(Path.Combine(local, nomeArquivo), filtro, formatar, null);

            // The window is disposed once ShowModoOperacao returns, and its result is returned.
            using (FProgressoAtualizacao progresso = new FProgressoAtualizacao(titulo, numeroEquipamento))
                return progresso.ShowModoOperacao(f => Coletar(Path.Combine(local, nomeArquivo), filtro, formatar, f));
        }

        /// <summary>Asks for blocks of records until the device answers with none left.</summary>
        private int Coletar(string arquivo, FiltroColeta filtro, Func<uint, RegistroAcesso, string> formatar, FProgressoAtualizacao progresso)
        {
            List<string> linhas = new List<string>();
            // The block number fits in two request bytes, so at most 65536 blocks are asked for.
            // The loop normally stops earlier, at the first empty or short answer.
            for (int bloco = 0; bloco <= ushort.MaxValue; bloco++)
            {
                byte[] pedido = new byte[9];
                // With a filter, bytes 1..3 hold the start date and bytes 4..6 the end date, each
                // as day, month, year BCD.
                pedido[0] = filtro.Habilitado ? COLETA_PERIODO : COLETA_NAO_COLETADOS;
                if (filtro.Habilitado)
                {
                    Array.Copy(DataHoraBcd(filtro.Inicio, false), 0, pedido, 1, 3);
                    Array.Copy(DataHoraBcd(filtro.Fim, false), 0, pedido, 4, 3);
                }
                // Block number in big-endian order in bytes 7 and 8: block 300 gives 0x01, 0x2C.
                pedido[7] = (byte)(bloco >> 8);
                pedido[8] = (byte)bloco;

                byte[] resposta;
                int retorno = Consulta(ComunicadorDefs.PROTO_COLLECT, pedido, out resposta);
                // An error in any block returns at once; lines already received are dropped and no
                // file is written.
                if (retorno != RetornoDefs.RETORNO_OK)
                    return retorno;
                // The answer is a count byte followed by that many 22-byte records. A count of 3
                // needs at least 67 bytes, and a shorter answer ends collection like an empty one,
                // its records unread.
                int quantidade = resposta.Length > 0 ? resposta[0] : 0;
                if (quantidade == 0 || resposta.Length < 1 + quantidade * TAMANHO_REGISTRO)
                    break;

                for (int i = 0; i < quantidade; i++)
                {
                    int p = 1 + i * TAMANHO_REGISTRO;
                    // The NSR is four big-endian bytes: 00 00 01 02 gives 258.
                    uint nsr = (uint)((resposta[p] << 24) | (resposta[p + 1] << 16) | (resposta[p + 2] << 8) | resposta[p + 3]);
                    RegistroAcesso registro = new RegistroAcesso();
                    // An unreadable date becomes DateTime.MinValue, which is printed as
                    // 01/01/0001.
                    registro.DataHora = LerDataHoraBcd(resposta, p + 4, true) ?? DateTime.MinValue;
                    registro.Cracha = Conversor.BcdToInt(Parte(resposta, p + 10, 8)).ToString();
                    registro.TipoRegistro = resposta[p + 18];
                    registro.FonteRegistro = resposta[p + 19];
                    // The direction byte is written as the character it codes.
                    registro.Sentido = ((char)resposta[p + 20]).ToString();
                    registro.Giro = resposta[p + 21];
                    linhas.Add(formatar(nsr, registro));
                }
                if (progresso != null)
                    progresso.SetInfoAtualizacao(string.Format("{0} registro(s) recebido(s)...", linhas.Count));
            }

            // When nothing was collected, no file is created or overwritten.
            if (linhas.Count == 0)
            {
                Log(string.Format("Nenhum registro a coletar no equipamento {0}.", numeroEquipamento));
                return RetornoDefs.RET_COLETA_NENHUMREGISTRO;
            }
            try
            {
                // All lines are written at once at the end; File.WriteAllLines replaces any
                // existing file of that name.
                File.WriteAllLines(arquivo, linhas.ToArray());
            }
            catch (Exception ex)
            {
                comunicadorObjetos.LogEventos.AdicionarExcecao("Erro ao gravar o arquivo de registros.", ex);
                return RetornoDefs.RET_COLETA_ERROARQUIVO;
            }
            Log(string.Format("{0} registro(s) do equipamento {1} gravado(s) em {2}.", linhas.Count, numeroEquipamento, arquivo));
            if (progresso != null)
                progresso.SetInfoAtualizacao(string.Format("{0} registro(s) gravado(s) em {1}.", linhas.Count, arquivo));
            return RetornoDefs.RETORNO_OK;
        }

        #endregion

        #region Atualização e biometria

        /// <summary>
        /// Writes Configuracao.ini, Usuarios.prv and Digitais.bin of the folder to the device (100
        /// when the folder does not exist); with the progress window it returns once that is closed.
        /// </summary>
        public int AtualizarEquipamento(string caminhoArquivo, bool mostraTelaProgresso = true)
        {
            if (status != StatusEquipamento.Conectado)
                return RetornoDefs.ERRO_EQUIPAMENTO_NAOCONECTADO;
            // The folder is checked here, before any page is sent.
            if (!PastaExiste(caminhoArquivo))
                return RetornoDefs.ERRO_USR_ARQUIVODIRINEXISTENTE;

            AtualizacaoEquipamento atualizacao = new AtualizacaoEquipamento(comunicadorObjetos);
            // Each update page goes through GravarPagina and so through Comando, which includes
            // its status check.
            atualizacao.OnGravaAtualizacao = GravarPagina;
            int retorno = atualizacao.IniciarAtualizacaoEquipamento(caminhoArquivo, numeroEquipamento, mostraTelaProgresso);
            Log(string.Format("Atualização do equipamento {0} a partir de {1}: {2}.", numeroEquipamento, caminhoArquivo, retorno));
            return retorno;
        }

        /// <summary>One update page: the first-page flag, then the page's bytes, under the set's proto.</summary>
        private int GravarPagina(byte[] dadosPagina, byte comando, string arquivo, bool inicioEnvio)
        {
            // The flag byte goes first: a 128-byte first page becomes 129 bytes starting with 1,
            // and later pages start with 0.
            byte[] dados = new byte[dadosPagina.Length + 1];
            dados[0] = (byte)(inicioEnvio ? 1 : 0);
            Array.Copy(dadosPagina, 0, dados, 1, dadosPagina.Length);
            return Comando(comando, dados);
        }

        /// <summary>Opens the biometric manager window (133 without a reader, 128 while one is open).</summary>
        public int GerenciadorBiometrico()
        {
            // The current status is passed in, so the manager knows whether the link is up.
            return ExecutarGerenciador(gb => gb.ExecutarGerenciadorBiometrico(status));
        }

        /// <summary>Exports the reader's fingerprints to DigitaisExportadas.bin and empties the reader.</summary>
        public int ExportarDigitais(bool mostraTelaProgresso = true)
        {
            return ExecutarGerenciador(gb => gb.ExecutarExportacaoDigitais(status, mostraTelaProgresso));
        }

        /// <summary>A biometric manager on this device's link (the caller disposes it).</summary>
        internal GerenciadorBiometrico CriarGerenciadorBiometrico()
        {
            return new GerenciadorBiometrico(numeroEquipamento, ProtocoloDados.Protocolo, comunicadorObjetos);
        }

        private int ExecutarGerenciador(Func<GerenciadorBiometrico, int> operacao)
        {
            if (status != StatusEquipamento.Conectado)
                return RetornoDefs.ERRO_EQUIPAMENTO_NAOCONECTADO;
            // Only Suprema and Virdi readers are supported; the reader type comes from byte 3 read
            // during Conectar.
            if (comunicadorObjetos.TipoLeitorBio != LeitorBio.Suprema && comunicadorObjetos.TipoLeitorBio != LeitorBio.Virdi)
                return RetornoDefs.ERRO_GB_SEMLEITOR;

            GerenciadorBiometrico gb;
            // The check and the assignment happen under one lock, so of two calls at the same time
            // the second gets ERRO_GB_EMEXECUAO.
            lock (comunicadorObjetos)
            {
                if (gerenciadorBiometrico != null)
                    return RetornoDefs.ERRO_GB_EMEXECUAO;
                gb = gerenciadorBiometrico = CriarGerenciadorBiometrico();
            }
            try
            {
                // The operation runs outside the lock, so a long window or export does not block
                // the check in other calls.
                return operacao(gb);
            }
            finally
            {
                // The finally block runs even when the operation throws, so the field is always
                // cleared and a later call can open a new manager.
                gb.Dispose();
                lock (comunicadorObjetos)
                    gerenciadorBiometrico = null;
            }
        }

        #endregion

        #region Auxiliares

        /// <summary>Sends a command that the device answers with a single byte.</summary>
        private int Comando(short proto, byte[] dados)
        {
            if (status != StatusEquipamento.Conectado)
                return RetornoDefs.ERRO_EQUIPAMENTO_NAOCONECTADO;
            try
            {
                // Link exceptions are logged and returned as the generic ERRO; any answer that is
                // not ACK, NAK, BSY or DNY becomes TIMEOUT.
                return CodigoRetorno(ProtocoloDados.EnviarComando(proto, dados));
            }
            catch (Exception ex)
            {
                comunicadorObjetos.LogEventos.AdicionarExcecao(string.Format("Erro ao enviar o comando 0x{0:X2}.", proto), ex);
                return RetornoDefs.ERRO;
            }
        }

        /// <summary>Sends a query that the device answers with a packet of the same proto.</summary>
        private int Consulta(short proto, byte[] dados, out byte[] resposta)
        {
            resposta = null;
            if (status != StatusEquipamento.Conectado)
                return RetornoDefs.ERRO_EQUIPAMENTO_NAOCONECTADO;
            try
            {
                resposta = ProtocoloDados.EnviarConsulta(proto, dados);
            }
            catch (Exception ex)
            {
                comunicadorObjetos.LogEventos.AdicionarExcecao(string.Format("Erro ao enviar a consulta 0x{0:X2}.", proto), ex);
                return RetornoDefs.ERRO;
            }
            // Only a null answer counts as a timeout. An empty array is RETORNO_OK, so callers
            // check the length themselves.
            return resposta != null ? RetornoDefs.RETORNO_OK : RetornoDefs.TIMEOUT;
        }

        private static int CodigoRetorno(PacoteRetornos? retorno)
        {
            // A null value falls to the default case and is reported as TIMEOUT.
            switch (retorno)
            {
                case PacoteRetornos.ACK: return RetornoDefs.RETORNO_OK;
                case PacoteRetornos.NAK: return RetornoDefs.ERRO_EQUIPAMENTO_COMANDOINVALIDO;
                case PacoteRetornos.BSY: return RetornoDefs.ERRO_EQUIPAMENTO_OCUPADO;
                case PacoteRetornos.DNY: return RetornoDefs.ERRO_EQUIPAMENTO_NAOLOGADO;
                default: return RetornoDefs.TIMEOUT;
            }
        }

        private static byte[] DataHoraBcd(DateTime d, bool comHora)
        {
            // Three bytes (day, month, two-digit year) or six with the time; each field becomes
            // one byte through InttoBcd. For example, 2024-03-05 uses the fields 5, 3 and 24.
            byte[] bcd = new byte[comHora ? 6 : 3];
            int[] campos = { d.Day, d.Month, d.Year % 100, d.Hour, d.Minute, d.Second };
            for (int i = 0; i < bcd.Length; i++)
                bcd[i] = Conversor.InttoBcd(campos[i], 1)[0];
            return bcd;
        }

        private static DateTime? LerDataHoraBcd(byte[] dados, int posicao, bool comHora)
        {
            try
            {
                // Reads day, month, year, hour, minute, second in the same order DataHoraBcd
                // writes them, adding 2000 to the year. A combination that is not a valid date
                // returns null.
                return new DateTime(2000 + Conversor.BcdToInt(dados[posicao + 2]), Conversor.BcdToInt(dados[posicao + 1]), Conversor.BcdToInt(dados[posicao]),
                    comHora ? Conversor.BcdToInt(dados[posicao + 3]) : 0, comHora ? Conversor.BcdToInt(dados[posicao + 4]) : 0, comHora ? Conversor.BcdToInt(dados[posicao + 5]) : 0);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        private static byte[] Parte(byte[] dados, int inicio, int tamanho)
        {
            // A negative size gives an empty array instead of an exception.
            byte[] parte = new byte[Math.Max(0, tamanho)];
            Array.Copy(dados, inicio, parte, 0, parte.Length);
            return parte;
        }

        /// <summary>16 ASCII characters, cut or padded with spaces.</summary>
        private static void Texto(string texto, byte[] destino, int posicao)
        {
            // Null counts as empty. A 20-character text is cut to 16 and a short one is padded
            // with spaces; Encoding.ASCII turns non-ASCII characters into '?'.
            byte[] ascii = Encoding.ASCII.GetBytes((texto ?? "").PadRight(TAMANHO_TEXTO).Substring(0, TAMANHO_TEXTO));
            Array.Copy(ascii, 0, destino, posicao, TAMANHO_TEXTO);
        }

        /// <summary>
        /// True for an existing folder, a drive root such as c:\ included (Mono's path mapping does
        /// not map a trailing backslash).
        /// </summary>
        private static bool PastaExiste(string pasta)
        {
            // The second check retries without trailing backslashes when the path as given is not
            // found.
            return !string.IsNullOrEmpty(pasta) && (Directory.Exists(pasta) || Directory.Exists(pasta.TrimEnd('\\')));
        }

        private void Log(string mensagem)
        {
            // Messages are dropped when no event log is set.
            if (comunicadorObjetos.LogEventos != null)
                comunicadorObjetos.LogEventos.AdicionarInformacao(mensagem);
        }

        #endregion
    }
}
