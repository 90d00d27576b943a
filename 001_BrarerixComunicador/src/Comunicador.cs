/*
 * Acts as the COM-visible entry point of the component. Inicializar opens the log, and
 * LocalizarEquipamentos refuses to run until it has. Discovery goes through ProtocoloDados, and
 * the devices found are returned as text. The component owns the device list, which is built with
 * a reference to this instance. Each Raise method turns a device into its number and list index
 * before firing the matching COM event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using Brarerix.Comunicador.ActiveX;
using Brarerix.LogEventos;
using Brarerix.Net;

namespace Brarerix.Comunicador
{
    /// <summary>
    /// The component's entry point: starts the log, finds turnstiles on the network and holds the
    /// list of devices, whose events it raises to the program.
    /// </summary>
    [ComVisible(true)]
    [Guid("5C0E9D1B-7A43-4E2F-9B1D-2E8F6A3C4D51")]
    [ProgId("Brarerix.Comunicador")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces(typeof(IComunicadorEvents))]
    public class Comunicador : IComunicador
    {
        /// <summary>
        /// Default log file name, placed next to the executable when no path is given.
        /// </summary>
        internal const string NOME_LOG_PADRAO = "BrarerixComunicador.log";
        internal const int TAMANHO_LOG_MB = 5;

        private readonly ListaEquipamentos listaEquipamentos;
        private Log log;

        public event ExcecaoDelegate OnExcecao;
        public event DesconectaDelegate OnDesconecta;
        public event SolicitarAcessoDelegate OnSolicitarAcesso;
        public event StatusAcessoDelegate OnStatusAcesso;

        public Comunicador()
        {
            listaEquipamentos = new ListaEquipamentos(this);
        }

        public ListaEquipamentos ListaEquipamentos
        {
            get { return listaEquipamentos; }
        }

        internal Log Log
        {
            get { return log; }
        }

        /// <summary>
        /// Starts the log; an empty path gets the default log file beside the program, handed back.
        /// 4 when already started, 18 when the log cannot be opened.
        /// </summary>
        public int Inicializar([Optional] ref string caminhoNomeLog)
        {
            // A second call leaves the first log in place.
            if (log != null)
                return RetornoDefs.ERRO_JA_INICIALIZADA;

            // A null or empty path is replaced and, being ref, returned to the caller as the path
            // actually used.
            if (string.IsNullOrEmpty(caminhoNomeLog))
                caminhoNomeLog = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), NOME_LOG_PADRAO);

            Log novoLog = new Log();
            // Exceptions reported by the log are forwarded to the program through OnExcecao.
            novoLog.OnExcecao += (classe, mensagem) => RaiseExcecao(classe, mensagem);
            try
            {
                novoLog.ConfigurarLog(caminhoNomeLog, TAMANHO_LOG_MB);
            }
            catch (Exception ex)
            {
                // A failed configuration is reported through OnExcecao and leaves log null, so
                // Inicializar can be called again.
                RaiseExcecao(ex.GetType().FullName, ex.Message);
                return RetornoDefs.ERRO_INICIAR_LOG;
            }

            // The field is set only after configuration succeeded; LocalizarEquipamentos tests it
            // for null to know the component was started.
            log = novoLog;
            log.AdicionarInformacao("Comunicador inicializado.");
            return RetornoDefs.RETORNO_OK;
        }

        /// <summary>
        /// Lists the turnstiles that answer the network discovery: one device per line, fields
        /// number;ip;port;connection;ip status. 48 when two devices share a number.
        /// </summary>
        public int LocalizarEquipamentos(out string listaEquipamentos)
        {
            listaEquipamentos = "";
            if (log == null)
                return RetornoDefs.ERRO_DLL_NAO_INICIALIZADA;

            TibboInfo[] modulos;
            try
            {
                // Discovery runs on a new ProtocoloDados; any exception becomes
                // ERRO_LISTAR_EQUIPAMENTOS with the text left empty.
                modulos = new ProtocoloDados().ListarEquipamentos();
            }
            catch (Exception ex)
            {
                log.AdicionarExcecao("Erro ao localizar os equipamentos.", ex);
                return RetornoDefs.ERRO_LISTAR_EQUIPAMENTOS;
            }

            StringBuilder lista = new StringBuilder();
            // Each device is one CRLF-terminated line, so the text is empty when no device
            // answered.
            foreach (TibboInfo m in modulos)
                lista.AppendFormat("{0};{1};{2};{3};{4}\r\n", m.NumeroEquipamento, m.IP, m.Porta, m.StatusConexao, m.StatusIP);
            listaEquipamentos = lista.ToString();
            log.AdicionarInformacao(string.Format("{0} equipamento(s) localizado(s).", modulos.Length));

            // Duplicates are checked after the text is built, so the caller gets the full list
            // along with the error; two modules both numbered 7 form one group of 2.
            if (modulos.GroupBy(m => m.NumeroEquipamento).Any(g => g.Count() > 1))
                return RetornoDefs.ERRO_EQUIPAMENTO_DUPLICADO;
            return RetornoDefs.RETORNO_OK;
        }

        internal void RaiseExcecao(string classeExcecao, string msgExcecao)
        {
            // The delegate is copied first so a handler removed between the null check and the
            // call cannot cause a null invocation.
            ExcecaoDelegate ev = OnExcecao;
            if (ev != null)
                ev(classeExcecao, msgExcecao);
        }

        internal void RaiseDesconecta(Equipamento equipamento)
        {
            DesconectaDelegate ev = OnDesconecta;
            if (ev != null)
                ev(equipamento.NumeroEquipamento, listaEquipamentos.IndiceEquipamento(equipamento.NumeroEquipamento));
        }

        internal void RaiseSolicitarAcesso(Equipamento equipamento, string numeroCracha, int periferico, int operacao, string dataHora, string crachaMestre, byte[] template)
        {
            SolicitarAcessoDelegate ev = OnSolicitarAcesso;
            if (ev != null)
                ev(equipamento.NumeroEquipamento, listaEquipamentos.IndiceEquipamento(equipamento.NumeroEquipamento), numeroCracha, periferico, operacao, dataHora, crachaMestre, template);
        }

        internal void RaiseStatusAcesso(Equipamento equipamento, int status)
        {
            StatusAcessoDelegate ev = OnStatusAcesso;
            if (ev != null)
                ev(equipamento.NumeroEquipamento, listaEquipamentos.IndiceEquipamento(equipamento.NumeroEquipamento), status);
        }
    }
}
