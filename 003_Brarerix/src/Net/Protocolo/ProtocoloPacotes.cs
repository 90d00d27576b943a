using System;
using System.Threading;
using System.Timers;
using System.Text;

namespace Brarerix.Net.Protocolo
{
    /// <summary>
    /// Frames outgoing packets and parses the incoming byte stream one byte at a time, raising
    /// packet, single-byte reply, error and disconnect events.
    /// </summary>
    public class ProtocoloPacotes
    {
        private const byte INICIO_PACOTE = (byte)'{';
        private const byte FIM_PACOTE = (byte)'}';

        private const byte RET_ACK = 0x06;
        private const byte RET_NAK = 0x15;
        private const byte RET_BSY = 0x1A;
        private const byte RET_DNY = 0x1C;

        /// <summary>
        /// Parser state is touched by the receive path under objLock and by the timer thread, which
        /// only clears recebendoPacote; volatile makes that clear visible to the next byte.
        /// </summary>
        private volatile bool recebendoPacote;
        private short protocoloDados;
        private int bytesEsperados;
        private int bytesRecebidos;
        private byte[] dados;
        private int posDados;
        private object objLock;

        private ClienteTCP cliente;
        private Monitor monitor;
        private System.Timers.Timer tmrPacote;

        public Monitor Monitor
        {
            get
            {
                return monitor;
            }
            set
            {
                monitor = value;
            }
        }

        public event PacoteRecebidoDelegate OnRecebePacote;
        public event PacoteRetornoRecebidoDelegate OnRecebeRetorno;

        public event ExcecaoDelegate OnExcecao;
        public event DesconectaDelegate OnDesconecta;

        #region CONSTRUTORES

        public ProtocoloPacotes()
        {
            cliente = new ClienteTCP();
            cliente.OnExcecao += new ExcecaoDelegate(TratarExcecao);
            cliente.OnRecebeDados += new RecebeDadosDelegate(RecebeDados);
            cliente.OnDesconecta += new DesconectaDelegate(TratarDesconexao);

            //Cria e configura timer
            CriaConfiguraTimer();

            //Cria o objLock
            objLock = new object();
        }

        #endregion

        #region PRIVADOS

        private void CriaConfiguraTimer()
        {
            tmrPacote = new System.Timers.Timer();
            // One-shot: it fires once, 10 s after the last byte of an unfinished packet, and is
            // restarted by every further byte.
            tmrPacote.AutoReset = false;
            tmrPacote.Interval = 10000;
            tmrPacote.Elapsed += new ElapsedEventHandler(TratarTimerPacote);

            tmrPacote.Enabled = false;
        }

        /// <summary>
        /// Drops a half-received packet so the next '{' starts a fresh one; the partial bytes are
        /// only shown on the monitor.
        /// </summary>
        private void TratarTimerPacote(object sender, ElapsedEventArgs e)
        {
            if (recebendoPacote == true)
            {
                recebendoPacote = false;

                if (monitor != null)
                {
                    // posDados counts the data bytes received so far; before the size bytes have
                    // arrived it is 0 and dados may still be null or hold an earlier packet.
                    byte[] dadosRecebidos = new byte[posDados];
                    if (posDados > 0)
                        Array.Copy(dados, dadosRecebidos, posDados);

                    string dadosMonitor = string.Format("ERRO: Ocorreu um timeout durante o recebimento do pacote.\r\n({0})",
                        Util.Conversor.ByteArrayToHexStr(dadosRecebidos));
                    monitor.ExibeStatus(dadosMonitor);
                }
            }
        }

        private void TratarDesconexao()
        {
            if (OnDesconecta != null)
            {
                // Each handler is started asynchronously through BeginInvoke, so a slow or
                // throwing handler does not hold up the caller or the other handlers.
                Delegate[] delegates = OnDesconecta.GetInvocationList();

                //Chama as rotinas registradas como eventos
                for (int i = 0; i < delegates.Length; i++)
                {
                    DesconectaDelegate ev = (DesconectaDelegate)delegates[i];
                    ev.BeginInvoke(null, null);
                }
            }
        }

        private void TratarExcecao(string classeExcecao, string msgExcecao)
        {
            if (OnExcecao != null)
            {
                Delegate[] delegates = OnExcecao.GetInvocationList();

                //Chama as rotinas registradas como eventos
                for (int i = 0; i < delegates.Length; i++)
                {
                    ExcecaoDelegate ev = (ExcecaoDelegate)delegates[i];
                    ev.BeginInvoke(classeExcecao, msgExcecao, null, null);
                }
            }
        }

        /// <summary>
        /// Outside a packet, any byte other than '{' is taken as a single-byte reply; inside one,
        /// bytes are counted as protocol, size MSB, size LSB, data and then the tail.
        /// </summary>
        private void ProcessaByte(byte b)
        {
            try
            {
                //*****Nenhum pacote está sendo recebido
                if (recebendoPacote == false)
                {
                    //*****Recebeu o byte delimitador do pacote
                    if (b == INICIO_PACOTE)
                    {
                        //Sinaliza que está recebendo um pacote
                        recebendoPacote = true;
                        bytesRecebidos = 0;
                        // Resets the count for the new packet; the real length is set once both
                        // size bytes arrive.
                        bytesEsperados = 3; //O preâmbulo é composto de 3 bytes
                        posDados = 0;
                    }
                    else //*****Não recebeu o byte delimitador do pacote. Portanto é um retorno de ACKDY
                    {
                        //Verifica o conteúdo do byte
                        PacoteRetornos retorno;
						string dadosMonitorString = "";
                        switch (b)
                        {
                            case RET_ACK:
                                retorno = PacoteRetornos.ACK;
								dadosMonitorString = "ACK";
                                break;
                            case RET_NAK:
                                retorno = PacoteRetornos.NAK;
								dadosMonitorString = "NAK";
                                break;
                            case RET_BSY:
                                retorno = PacoteRetornos.BSY;
								dadosMonitorString = "BSY";
                                break;
                            case RET_DNY:
                                retorno = PacoteRetornos.DNY;
								dadosMonitorString = "DNY";
                                break;
                            // An unknown reply byte is reported as NAK, and the monitor shows its
                            // hex value.
                            default:
                                retorno = PacoteRetornos.NAK;
								dadosMonitorString = Brarerix.Util.Conversor.ConvertToHex(b);
                                break;
                        }

                        if (OnRecebeRetorno != null)
                        {
                            Delegate[] delegates = OnRecebeRetorno.GetInvocationList();

                            //Chama as rotinas registradas como eventos
                            for (int i = 0; i < delegates.Length; i++)
                            {
                                PacoteRetornoRecebidoDelegate ev = (PacoteRetornoRecebidoDelegate)delegates[i];
                                ev.BeginInvoke(retorno, null, null);
                            }
                        }
                       
                        //Exibe o retorno no monitor, caso exista
                        if (monitor != null)
                        {
							
                            monitor.ExibePacoteRecebido(dadosMonitorString);
						}
                    }
                }
                else //*****Na espera dos dados do pacote
                {
                    //Configura o timer
                    try
                    {
                        // Stop then Start restarts the 10 s window from this byte.
                        tmrPacote.Stop();
                        tmrPacote.Start();
                    }
                    catch (Exception ex)
                    {
                        if (monitor != null)
                        {
                            monitor.ExibeStatus("Erro ao configurar o timer: " + ex.Message);
                        }
                    }

                    bytesRecebidos++;
                    //Verifica se está recebendo o primeiro byte do protocolo dos dados
                    if (bytesRecebidos == 1)
                    {
                        protocoloDados = b;
                    }
                    else if (bytesRecebidos == 2) //Verifica se está recebendo o primeiro byte do tamanho dos dados
                    {
                        // Size is big-endian: bytes 0x01 0x02 give 0x0102 = 258 data bytes.
                        bytesEsperados = b << 8;
                    }
                    else if (bytesRecebidos == 3) //Verifica se está recebendo o segundo byte do tamanho dos dados
                    {
                        bytesEsperados += b;

                        dados = new byte[bytesEsperados];
                        // With 4 added, bytesEsperados is the byte count at which the packet ends:
                        // 3 preamble bytes plus N data bytes plus the end mark. For N = 2 the
                        // packet ends at byte 6, after bytes 4 and 5 fill dados[0] and dados[1].
                        bytesEsperados += 4; //Atualiza a quantidade de bytes para incluir o sufixo de 4 bytes
                    }
                    else if (bytesRecebidos == bytesEsperados) //Verifica se está recebendo o último byte do pacote
                    {
                        recebendoPacote = false;

                        //Desativa o timer
                        tmrPacote.Stop();

                        if (OnRecebePacote != null)
                        {
                            Delegate[] delegates = OnRecebePacote.GetInvocationList();

                            //Chama as rotinas registradas como eventos
                            for (int i = 0; i < delegates.Length; i++)
                            {
                                PacoteRecebidoDelegate ev = (PacoteRecebidoDelegate)delegates[i];
                                // The same dados array goes to every handler and the monitor; the
                                // next packet allocates a new array, so handlers keep their own
                                // copy.
                                ev.BeginInvoke(protocoloDados, dados, null, null);
                            }
                        }

                        //Caso tenha sido configurado o monitor, exibe o pacote recebido
                        if (monitor != null)
                        {
                            monitor.ExibePacoteRecebido(dados);
                        }
                    }
                    else
                    {
                        // A size of zero still ends correctly, because byte 4 matches
                        // bytesEsperados before any write here.
                        dados[posDados++] = b;
                    }
                }
            }
            catch (Exception ex)
            {
                if (OnExcecao != null)
                {
                    TratarExcecao(ex.GetType().FullName, ex.Message);
                }
				
				if (monitor != null)
                    monitor.ExibeStatus("Monitor.ProcessaByte: " + ex.Message);
            }
        }

        private void RecebeDados(byte[] dados)
        {
            //Garante exclusão mútua
            lock (objLock)
            {
                foreach (byte b in dados)
                {
                    ProcessaByte(b);
                }
            }
        }

        private byte[] Empacotar(short protocoloDados, byte[] dados)
        {
            // Five framing bytes: start mark, protocol, two size bytes and end mark. A null data
            // array sends a packet with size 0.
            byte[] pacote = new byte[5 + ((dados != null) ? dados.Length : 0)];

            //Configura o byte de inicio do pacote
            pacote[0] = INICIO_PACOTE;

            //Configura o byte de protocolo
            pacote[1] = (byte)protocoloDados;

            //Verifica se o array de dados é vazio
            if (dados != null)
            {
                //Configura o byte de tamanho MSB
                pacote[2] = (byte)(dados.Length >> 8);

                //Configura o byte de tamanho LSB
                pacote[3] = (byte)dados.Length;

                //Copia o array de dados para o pacote
                Array.Copy(dados, 0, pacote, 4, dados.Length);
            }
            else
            {
                //Configura o valor de tamanho 0
                pacote[2] = 0;
                pacote[3] = 0;
            }

            //Adiciona o terminador do pacote
            pacote[pacote.Length - 1] = FIM_PACOTE;

            //Retorna o pacote
            return pacote;
        }

        #endregion

        #region PÚBLICOS

        public void Conectar(string host, int porta, int timeOut)
        {
            try
            {
                cliente.Conectar(host, porta, timeOut);

                if (monitor != null)
                    monitor.ExibeConexaoEstabelecida(host, porta);
            }
            catch (Exception)
            {
                throw;
            }
        }

        public void Desconectar()
        {
            cliente.Desconectar();

            if (monitor != null)
                monitor.ExibeConexaoEncerrada();
        }

        public void EnviarPacote(short protocoloDados, byte[] dados)
        {
            try
            {
                //Adiciona as informações do pacote (preâmbulo e sufixo)
                byte[] dadosEmpacotados = Empacotar(protocoloDados, dados);

                cliente.Enviar(dadosEmpacotados, dadosEmpacotados.Length);

                if (monitor != null)
                {
                    monitor.ExibePacoteEnviado(dados);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
    }
}
