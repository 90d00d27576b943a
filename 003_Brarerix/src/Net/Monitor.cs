/*
 * Records network activity as numbered, timestamped lines: received and sent payloads, status
 * text, and connections opening and closing. It can also append each line to a log file and
 * notifies subscribers. Each Exibe method either hands off to its string overload or follows the
 * same sequence under objLock: return if Ativo is false, advance the shared idPacote counter,
 * format the line, write it through GravarInfoLog when CaminhoNomeLog is set, then start each
 * subscribed handler with BeginInvoke. GravarInfoLog reopens the file through CriarAbrirArquivo on
 * every write and turns any failure into an OnExcecao notification instead of throwing.
 */
#region Using

using System;
using System.Windows.Forms;
using System.Runtime.Remoting.Messaging;
using Brarerix.Util;
using Brarerix.Net;
using System.IO;
using System.Text;

#endregion

namespace Brarerix.Net
{
    public class Monitor
    {
        /// <summary>
        /// One sequence counter shared by every entry kind, so received, sent, status and
        /// connection entries interleave in a single numbering; connection entries advance it even
        /// though their text omits it. Printed with {0:00000}, so 42 shows as 00042 and values
        /// above 99999 simply grow wider.
        /// </summary>
        private uint idPacote = 0;
        private FileStream fileLog = null;
        /// <summary>
        /// Guards idPacote, fileLog and event dispatch, so concurrent callers get distinct numbers
        /// and file writes do not interleave.
        /// </summary>
        private object objLock = new object();

        /// <summary>
        /// When false, the Exibe methods return before touching the counter, so numbering resumes
        /// where it stopped once re-enabled.
        /// </summary>
        private bool ativo = true;
        public bool Ativo
        {
            get { return this.ativo; }
            set { this.ativo = value; }
        }

        /// <summary>
        /// An empty value makes the Exibe methods skip file logging; a non-empty value must include
        /// an existing directory, or every write ends in OnExcecao.
        /// </summary>
        private string caminhoNomeLog = "";
        public string CaminhoNomeLog
        {
            get { return this.caminhoNomeLog; }
            set { this.caminhoNomeLog = value; }
        }


        #region Delegates

        /// <summary>
        /// Receives the exception's full type name and message when a log write fails; nothing else
        /// in this class raises it.
        /// </summary>
        public event ExcecaoDelegate OnExcecao;

        public event MonitorPacoteDelegate OnRecebeDados;
        public event MonitorPacoteDelegate OnEnviaDados;

        public event MonitorConexaoEstabelecidaDelegate OnConexaoEstabelecida;
        public event MonitorConexaoEncerradaDelegate OnConexaoEncerrada;


        /// <summary>
        /// Status entries reuse the packet delegate shape: sequence number, time and text.
        /// </summary>
        public event MonitorPacoteDelegate OnStatus;

        #endregion
        #region Internal Methods

        /// <summary>
        /// Example: with idPacote at 6 and the clock at 14:03:09.045, dados "AB" yields
        /// 00007::14:03:09:045&lt;&lt;AB, where ':' is the current culture's time separator.
        /// </summary>
        internal void ExibePacoteRecebido(string dados)
        {
            lock (objLock)
            {
                if (!ativo) return;

                DateTime dataHora = DateTime.Now;

                this.idPacote++;

                // The milliseconds within the current second, padded to three digits.
                string msg = string.Format("{0:00000}::{1:HH:mm:ss:}{2:D3}<<{3}", this.idPacote, dataHora, dataHora.Millisecond, dados);

                if (!string.IsNullOrEmpty(this.CaminhoNomeLog))
                {
                    this.GravarInfoLog(msg);
                }

                if (this.OnRecebeDados != null)
                {
                    // BeginInvoke runs each handler on a thread-pool thread, so subscribers must
                    // marshal to the UI thread themselves. It also passes a fresh DateTime.Now
                    // rather than the logged timestamp.
                    foreach (MonitorPacoteDelegate ev in this.OnRecebeDados.GetInvocationList())
                        ev.BeginInvoke(this.idPacote, DateTime.Now, dados, null, null);
                }
            }
        }

        /// <summary>
        /// The bytes become uppercase two-digit hex joined by dots, so {0x0A, 0xFF} is logged as
        /// 0A.FF and an empty array as an empty payload.
        /// </summary>
        internal void ExibePacoteRecebido(byte[] pacote)
        {
            this.ExibePacoteRecebido(Conversor.ByteArrayToHexStr(pacote));
        }


        /// <summary>
        /// Same sequence as ExibePacoteRecebido, but &gt;&gt; marks outgoing data, so a log reader
        /// can tell direction from the marker.
        /// </summary>
        internal void ExibePacoteEnviado(string dados)
        {
            lock (objLock)
            {
                if (!ativo) return;

                this.idPacote++;

                DateTime dataHora = DateTime.Now;

                string msg = string.Format("{0:00000}::{1:HH:mm:ss:}{2:D3}>>{3}", this.idPacote, dataHora, dataHora.Millisecond, dados);

                if (!string.IsNullOrEmpty(this.CaminhoNomeLog))
                {
                    this.GravarInfoLog(msg);
                }

                if (this.OnEnviaDados != null)
                {
                    foreach (MonitorPacoteDelegate ev in this.OnEnviaDados.GetInvocationList())
                        ev.BeginInvoke(this.idPacote, DateTime.Now, dados, null, null);
                }
            }
        }

        internal void ExibePacoteEnviado(byte[] pacote)
        {
            // A null packet is still numbered and reported, as an empty payload.
            if (pacote != null)
            {
                this.ExibePacoteEnviado(Conversor.ByteArrayToHexStr(pacote));
            }
            else
                this.ExibePacoteEnviado("");
        }

        /// <summary>
        /// Status lines put :: where packet lines put &lt;&lt; or &gt;&gt; before the text.
        /// </summary>
        internal void ExibeStatus(string dados)
        {
            lock (objLock)
            {
                if (!ativo) return;

                this.idPacote++;

                DateTime dataHora = DateTime.Now;

                string msg = string.Format("{0:00000}::{1:HH:mm:ss}{2:D3}::{3}", this.idPacote, dataHora, dataHora.Millisecond, dados);

                if (!string.IsNullOrEmpty(this.CaminhoNomeLog))
                {
                    this.GravarInfoLog(msg);
                }

                if (this.OnStatus != null)
                {
                    foreach (MonitorPacoteDelegate ev in this.OnStatus.GetInvocationList())
                        ev.BeginInvoke(this.idPacote, DateTime.Now, dados, null, null);
                }
            }
        }

        /// <summary>
        /// The counter advances, but the log text carries only host, port and time; handlers
        /// receive the time, host and port.
        /// </summary>
        internal void ExibeConexaoEstabelecida(string host, int porta)
        {
            lock (objLock)
            {
                if (!ativo) return;

                this.idPacote++;

                DateTime dataHora = DateTime.Now;

                string msg = string.Format("Conectado em {0}:{1} {2:HH:mm:ss:}{3:D3}", host, porta, dataHora, dataHora.Millisecond);

                if (!string.IsNullOrEmpty(this.CaminhoNomeLog))
                {
                    this.GravarInfoLog(msg);
                }

                if (this.OnConexaoEstabelecida != null)
                {
                    foreach (MonitorConexaoEstabelecidaDelegate ev in this.OnConexaoEstabelecida.GetInvocationList())
                        ev.BeginInvoke(DateTime.Now, host, porta, null, null);
                }
            }
        }

        /// <summary>
        /// Like ExibeConexaoEstabelecida, it uses up a sequence number without printing it;
        /// handlers receive only the time.
        /// </summary>
        internal void ExibeConexaoEncerrada()
        {
            lock (objLock)
            {
                if(!ativo) return;

                this.idPacote++;

                DateTime dataHora = DateTime.Now;

                string msg = string.Format("Desconectado {0:HH:mm:ss:}{1:D3}", dataHora, dataHora.Millisecond);

                if (!string.IsNullOrEmpty(this.CaminhoNomeLog))
                {
                    this.GravarInfoLog(msg);
                }

                if (this.OnConexaoEncerrada != null)
                {
                    foreach (MonitorConexaoEncerradaDelegate ev in this.OnConexaoEncerrada.GetInvocationList())
                        ev.BeginInvoke(DateTime.Now, null, null);
                }
            }
        }

        #endregion

        /// <summary>
        /// Closes any stream left by the previous call, then opens caminhoNomeLog according to the
        /// flags and leaves the new stream in fileLog for the caller.
        /// </summary>
        private void CriarAbrirArquivo(bool forceCreate, bool readFile)
        {
            try
            {
                //caminho existe
                //verifia se ja foi criado o arquivo
                //abrir
                if (this.fileLog != null)
                {
                    this.fileLog.Close();
                }

                string diretorio = Path.GetDirectoryName(this.caminhoNomeLog);
                // A bare file name has an empty directory part, which Directory.Exists rejects, so
                // the path must name its folder.
                if (string.IsNullOrEmpty(this.caminhoNomeLog) || !Directory.Exists(diretorio))
                {
                    throw new MonitorException("O caminho esta vazio ou não existe.");
                }

                // readFile opens a file that must exist. Otherwise an existing file is appended to
                // unless forceCreate is set; forceCreate truncates a file that must already exist;
                // a missing file is created. GravarInfoLog passes (false, false), so it appends or
                // creates.
                if (readFile)
                {
                    this.fileLog = new FileStream(this.caminhoNomeLog, FileMode.Open);
                }
                else
                {
                    if (File.Exists(this.caminhoNomeLog) && !forceCreate)
                    {
                        //abre a gravacao no final
                        this.fileLog = new FileStream(this.caminhoNomeLog, FileMode.Append);
                    }
                    else
                    {
                        if (forceCreate)
                        {
                            this.fileLog = new FileStream(this.caminhoNomeLog, FileMode.Truncate);
                        }
                        else
                        {
                            this.fileLog = new FileStream(this.caminhoNomeLog, FileMode.OpenOrCreate);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Rethrows unchanged with the stack trace intact; GravarInfoLog is the caller that
                // catches it.
                throw;
            }
        }

        /// <summary>
        /// Appends one entry per call as UTF-16 text, putting the CRLF before each entry rather
        /// than after it.
        /// </summary>
        internal void GravarInfoLog(string mensagem)
        {
            string txt = "";

            // The Exibe methods call this while already holding objLock; the C# lock is re-entrant
            // on the same thread, so taking it again does not block.
            lock (objLock)
            {
                try
                {
                    this.CriarAbrirArquivo(false, false);

                    txt += mensagem;

                    if (fileLog.CanWrite)
                    {
                        StreamWriter writer = new StreamWriter(fileLog, Encoding.Unicode);
                        // Length is read after opening in append mode, so it is the existing file
                        // size: the first entry in an empty file gets no leading CRLF, and later
                        // ones do.
                        if (this.fileLog.Length > 0)
                        {
                            txt = "\r\n" + txt;
                        }

                        writer.Write(txt);
                        // Flush pushes the buffered text to the file; the stream itself is closed
                        // by the next call's CriarAbrirArquivo.
                        writer.Flush();
                    }
                    else
                    {
                        throw new MonitorException("Não foi permitido efetuar gravações no arquivo de Log do monitor.");
                    }
                }
                catch (Exception ex)
                {
                    // No failure escapes this method; with no OnExcecao subscribers it is dropped
                    // silently.
                    if (this.OnExcecao != null)
                    {
                        foreach (ExcecaoDelegate ev in this.OnExcecao.GetInvocationList())
                            ev.BeginInvoke(ex.GetType().FullName, ex.Message, null, null);
                    }
                }
            }
        }
    }
}
