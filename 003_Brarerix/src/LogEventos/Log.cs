/*
 * Keeps a text log in one file guarded by a Mutex: ConfigurarLog records the path and opens the
 * stream, and every later write or read goes through CriarAbrirArquivo, which closes and reopens
 * the single FileStream in append, truncate or read mode. Each write first reopens the file,
 * truncating it once it has grown past the configured size, then formats a timestamped record with
 * its level and, for exceptions or in debug mode, a call-stack listing. Write failures are never
 * thrown to the caller; they are reported through the OnExcecao event instead.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Diagnostics;

namespace Brarerix.LogEventos
{
    /// <summary>
    /// Classe que permite realizar auditoria de ações e operações de um sistema.
    /// </summary>
    public class Log
    {
        /// <summary>
        /// Bytes per megabyte, used to turn tamanhoArquivoMB into a byte limit.
        /// </summary>
        const int totalbytespormega = 1024 * 1024;

        private string caminhoNomeLog = null;
        /// <summary>
        /// Stays 5 unless ConfigurarLog receives a positive size.
        /// </summary>
        private int tamanhoArquivoMB = 5;
        /// <summary>
        /// The only open handle to the log; CriarAbrirArquivo replaces it on every call, so no
        /// reader or writer built on it remains usable across calls.
        /// </summary>
        private FileStream fileLog = null;
        /// <summary>
        /// Set only after ConfigurarLog has opened the file; until then GravarInfoLog reports an
        /// error through OnExcecao and writes nothing.
        /// </summary>
        private bool logInicializado = false;
        /// <summary>
        /// An unnamed Mutex, so it serializes the threads using this one Log instance only, not
        /// other processes writing the same file.
        /// </summary>
        private Mutex mtx;
        private bool modoDebug;
        
        /// <summary>
        /// Invoked with BeginInvoke, so handlers get the exception type name and message on a
        /// thread-pool thread, possibly after the failing call has returned.
        /// </summary>
        public event ExcecaoDelegate OnExcecao;

        #region Construtor e Destrutor

        /// <summary>
        /// Construtor da classe Log.
        /// </summary>
        public Log()
        {
            mtx = new Mutex();
        }

        /// <summary>
        /// Destrutor da classe Log.
        /// </summary>
        ~Log()
        {
            if (fileLog != null)
            {
                fileLog.Close();
            }
        }

        #endregion

        #region Funções Privadas

        /// <summary>
        /// Cria/Abre um arquivo de log para gravação ou leitura
        /// </summary>
        /// <param name="forceCreate">Flag que indica se o mesmo será forçadamente criado (se o arquivo já existir será deletado e criado novamente)</param>
        /// <param name="readFile">Flag que indica se o arquivo será somente para leitura</param>
        private void CriarAbrirArquivo(bool forceCreate, bool readFile)
        {
            try
            {
                // Closing first means at most one handle is open and the previous mode is dropped
                // before the new one is chosen.
                if (fileLog != null)
                {
                    fileLog.Close();
                }

                string caminhoArquivo = Path.GetDirectoryName(caminhoNomeLog);
                // Raises LogException when no path has been configured or the folder of the path
                // is missing; during writes GravarInfoLog reports this through OnExcecao, while
                // RetornarConteudoArquivo lets it propagate.
                if (string.IsNullOrEmpty(caminhoNomeLog) || !Directory.Exists(caminhoArquivo))
                {
                    throw new LogException("O objeto de log não foi corretamente iniciado.");
                }

                if (readFile)
                {
                    // FileMode.Open requires the file to exist, so reading a log that was never
                    // created throws.
                    fileLog = new FileStream(this.caminhoNomeLog, FileMode.Open);
                }
                else
                {
                    if (File.Exists(this.caminhoNomeLog) && !forceCreate)
                    {
                        // An existing file is appended to, with ReadWrite sharing so other handles
                        // may open it at the same time.
                        fileLog = new FileStream(this.caminhoNomeLog, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    }
                    else if (forceCreate)
                    {
                        // Truncate empties the file but needs it to exist; VerificarArquivo only
                        // asks for this after File.Exists.
                        fileLog = new FileStream(this.caminhoNomeLog, FileMode.Truncate, FileAccess.Write, FileShare.ReadWrite);
                    }
                    else
                    {
                        // No file yet: it is created.
                        fileLog = new FileStream(this.caminhoNomeLog, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region Funções Públicas

        /// <summary>
        /// Inicializa a log com as configurações de gravação.
        /// </summary>
        /// <param name="caminhoNomeLog">Nome e caminho do arquivo de Log</param>
        /// <param name="tamanhoArquivoMB">Tamanho máximo em Megas para o arquivo de LOG</param>
        /// <param name="modoDebug">Indica se o modo de Log atual é Debug (gravar mais dados de linha por linha de debug)</param>
        public void ConfigurarLog(string caminhoNomeLog, int tamanhoArquivoMB, bool modoDebug = false)
        {
            // Zero or negative sizes keep the current limit, 5 MB at first.
            if (tamanhoArquivoMB > 0)
            {
                this.tamanhoArquivoMB = tamanhoArquivoMB;
            }

            if (!Directory.Exists(Path.GetDirectoryName(caminhoNomeLog)))
            {
                throw new ArgumentException("Diretório inexistente.", "NomeCaminhoLog");
            }

            // A path without an extension is rejected: 'C:\logs\app' throws, 'C:\logs\app.log'
            // passes.
            string extensao = Path.GetExtension(caminhoNomeLog);
            if (extensao == "")
            {
                throw new ArgumentException("O arquivo informado esta inválido.", "NomeCaminhoLog");
            }

            // Stored before the file is opened, so a failed open keeps the new path and mode but
            // leaves logInicializado as it was.
            this.caminhoNomeLog = caminhoNomeLog;
            this.modoDebug = modoDebug;

            try
            {
                CriarAbrirArquivo(false, false);
                logInicializado = true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Adiciona informação no Log.
        /// </summary>
        /// <param name="informacao">Informação a ser gravada no Log.</param>
        public void AdicionarInformacao(string informacao)
        {
            GravarInfoLog(informacao, TipoMensagem.Info, null);
        }

        /// <summary>
        /// Adiciona alerta no Log.
        /// </summary>
        /// <param name="alerta">Alerta a ser gravado no Log.</param>
        public void AdicionarAlerta(string alerta)
        {
            GravarInfoLog(alerta, TipoMensagem.Alerta, null);
        }

        /// <summary>
        /// Adiciona informação de erro no Log.
        /// </summary>
        /// <param name="erro">Informação de erro a ser gravado no Log.</param>
        public void AdicionarErro(string erro)
        {
            GravarInfoLog(erro, TipoMensagem.Erro, null);
        }

        /// <summary>
        /// Adiciona informação de exceção no Log.
        /// </summary>
        /// <param name="excecao">Informação de exceção a ser gravado no Log.</param>
        public void AdicionarExcecao(string excecao, Exception objetoExcecao)
        {
            GravarInfoLog(excecao, TipoMensagem.Excecao, objetoExcecao);
        }

        /// <summary>
        /// Adiciona informação no Log.
        /// </summary>
        /// <param name="mensagem">Informação a ser gravada no Log.</param>
        public void AdicionarMensagem(string mensagem)
        {
            GravarInfoLog(mensagem, TipoMensagem.None, null);
        }

        /// <summary>
        /// Retorna o conteúdo existente no arquivo de Log.
        /// </summary>
        /// <param name="arrConteudo">Array de strings que ira armazenar o conteúdo do arquivo.</param>
        public void RetornarConteudoArquivo(ArrayList arrConteudo)
        {
            // Reads every line of the log into arrConteudo, clearing it first, while holding the
            // same mutex as writes so no record is half written during the read. The finally block
            // reopens the file for appending and releases the mutex, even when arrConteudo is
            // null.
            try
            {
                mtx.WaitOne();

                try
                {
                    CriarAbrirArquivo(false, true);

                    if (arrConteudo == null)
                    {
                        throw new ArgumentException("O array informado esta inválido.", "arrConteudo");
                    }

                    string linha = "";
                    arrConteudo.Clear();

                    StreamReader reader = new StreamReader(fileLog);

                    while ((linha = reader.ReadLine()) != null)
                        arrConteudo.Add(linha);
                }
                finally { try { CriarAbrirArquivo(false, false); } finally { mtx.ReleaseMutex(); } }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region Funções Auxiliares

        /// <summary>
        /// Verifica se o arquivo de Log pode ser utilizado.
        /// Caso o mesmo ultrapasse o tamanho máximo permitido, será criado um novo arquivo de Log.
        /// </summary>
        private void VerificarArquivo()
        {
            int tamanhoMaximoArqEmBytes = 0;

            // With the default 5 MB the limit is 5 * 1048576 = 5242880 bytes.
            tamanhoMaximoArqEmBytes = tamanhoArquivoMB * totalbytespormega;

            if (File.Exists(caminhoNomeLog))
            {
                // Uses the length of the currently open stream: once it exceeds the limit the
                // whole file is truncated, so older records are lost rather than moved aside;
                // otherwise the file is reopened for appending.
                if (fileLog.Length.CompareTo(tamanhoMaximoArqEmBytes) > 0)
                {
                    CriarAbrirArquivo(true, false);
                }
                else
                {
                    CriarAbrirArquivo(false, false);
                }
            }
        }
                
        /// <summary>
        /// Grava informações no Log (de acordo com o tipo de mensagem passado como parametro)
        /// </summary>
        /// <param name="mensagem">Mensagem a ser gravada no Log</param>
        /// <param name="tipoMensagem">Tipo de Mensagem da gravação (INFO, ALERTA, ERRO ou EXCEÇÃO)</param>
        /// <param name="excecao">Exceção gerada (caso tipo de mensagem seja "EXCEÇÃO")</param>
        private void GravarInfoLog(string mensagem, TipoMensagem tipoMensagem, Exception excecao)
        {
            string strGravacao = "";
            string debug = "";

            // The mutex covers the whole record, including size check, formatting and flush, and
            // is released in finally even on the early return.
            mtx.WaitOne();
            try
            {
                if (!logInicializado)
                {
                    LogException logException = new LogException("O Log não foi inicializado.");

                    if (OnExcecao != null)
                        foreach (ExcecaoDelegate ev in OnExcecao.GetInvocationList())
                            ev.BeginInvoke(logException.GetType().FullName, logException.Message, null, null);

                    return;
                }

                // Any failure from here on is caught below and reported through OnExcecao, so
                // callers of the Adicionar methods never see an exception.
                try
                {
                    VerificarArquivo();

                    // The same variable later collects the stack listing, so the Debug line begins
                    // with this timestamp.
                    debug = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff");

                    switch (tipoMensagem)
                    {
                        case TipoMensagem.None:
                            // Each record has the form '<timestamp> LEVEL - message', e.g.
                            // AdicionarAlerta("disk low") yields '<...> ALERTA - disk low'; None
                            // leaves the level empty.
                            strGravacao = string.Format("<{0}> {1} - {2}", debug, "", mensagem);
                            break;
                        case TipoMensagem.Info:
                            strGravacao = string.Format("<{0}> {1} - {2}", debug, "INFO", mensagem);
                            break;
                        case TipoMensagem.Alerta:
                            strGravacao = string.Format("<{0}> {1} - {2}", debug, "ALERTA", mensagem);
                            break;
                        case TipoMensagem.Erro:
                            strGravacao = string.Format("<{0}> {1} - {2}", debug, "ERRO", mensagem);
                            break;
                        case TipoMensagem.Excecao:
                            strGravacao = string.Format("<{0}> {1} - {2}", debug, "EXCEÇÃO", mensagem);

                            // Skipping one frame drops GravarInfoLog itself, so frame 0 is
                            // AdicionarExcecao, frame 1 its caller, and frame 2 the method that
                            // called that caller, whose name is written as Função.
                            StackTrace stackTrace = new StackTrace(1, true);
                            foreach (StackFrame frame in stackTrace.GetFrames())
                            {
                                // debug already holds the timestamp, so every method signature,
                                // the first included, is preceded by ' - ' and a line break.
                                if (debug != "") 
                                    debug += " - \r\n";

                                debug += frame.GetMethod(); 
                            }

                            if (excecao != null)
                                strGravacao += string.Format("\r\nFunção: {0} \r\nTipo: {1} \r\nMensagem: {2}", stackTrace.GetFrame(2).GetMethod().Name, excecao.GetType().FullName, excecao.Message); 

                            strGravacao += string.Format("\r\nDebug: {0} ", debug);

                            break;
                    }

                    // In debug mode the other levels also get the call chain, joined on one line
                    // with ' - ' instead of line breaks; exception records already carry theirs.
                    if (modoDebug && tipoMensagem != TipoMensagem.Excecao)
                    {
                        StackTrace stackTrace = new StackTrace(1, true);

                        foreach (StackFrame frame in stackTrace.GetFrames())
                        {
                            if (debug != "") 
                                debug += " - "; 

                            debug += frame.GetMethod();
                        }

                        strGravacao += string.Format("\r\nDebug: {0} ", debug);
                    }

                    if (fileLog.CanWrite)
                    {
                        // The writer is only flushed, never disposed; disposing it would also
                        // close fileLog. Text is written as UTF-16, with a byte-order mark only
                        // when the stream is at its start.
                        StreamWriter writer = new StreamWriter(fileLog, System.Text.Encoding.Unicode);

                        // The separator goes before each record except the first in the file, so
                        // the file never starts or ends with one.
                        if (fileLog.Length > 0)
                            strGravacao = "\r\n----------------------------------------------------------------------------------------------------------------------\r\n" + strGravacao;

                        writer.Write(strGravacao);
                        writer.Flush();
                    }
                    else
                    {
                        throw new LogException("Não foi permitido efetuar gravações no arquivo de Log.");
                    }
                }
                catch (Exception exc)
                {
                    // Errors stop here after being passed to OnExcecao; with no subscriber they
                    // are dropped silently.
                    if (OnExcecao != null)
                        foreach (ExcecaoDelegate ev in OnExcecao.GetInvocationList())
                            ev.BeginInvoke(exc.GetType().FullName, exc.Message, null, null);
                }
            }
            finally
            {
                mtx.ReleaseMutex();
            }
        }

        #endregion
    }
}
