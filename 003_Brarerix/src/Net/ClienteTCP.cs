using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Brarerix.Util;


namespace Brarerix.Net
{
    public delegate void RecebeDadosDelegate(byte[] dados);

    public delegate void DesconectaDelegate();

    /// <summary>
    /// TCP link to a module: a background thread polls the stream and hands each chunk it reads to
    /// OnRecebeDados, in the order the chunks arrive.
    /// </summary>
    public class ClienteTCP
    {
        private bool conexaoAberta;
        private TcpClient cliente;
        private NetworkStream streamDados;
        private Thread conThread;
        /// <summary>
        /// Serialises Enviar so that writes from different threads do not interleave on the stream.
        /// </summary>
        private Mutex mtxEnvio;

        public bool ConexaoAberta
        {
            get
            {
                return conexaoAberta;
            }
        }

        #region EVENTOS
        public event RecebeDadosDelegate OnRecebeDados;
        public event ExcecaoDelegate OnExcecao;
        public event DesconectaDelegate OnDesconecta;
        #endregion

        #region CONSTRUTORES

        public ClienteTCP()
        {
            mtxEnvio = new Mutex();
            conexaoAberta = false;
        }

        #endregion

        #region PRIVADOS

        protected void VerificaConexao()
        {
            //Verifica se a conexão está ativa
            if (cliente.Connected == false || (cliente.Client.Poll(0, SelectMode.SelectRead) && cliente.Client.Available == 0))
            {
                conexaoAberta = false;
            }
            else
            {
                //Verifica se o endereço ip é 0.0.0.0, isso significa que a conexão é invalida
                if (string.Equals(((System.Net.IPEndPoint)cliente.Client.LocalEndPoint).Address.ToString(), "0.0.0.0"))
                {
                    conexaoAberta = false;
                }
            }

            //Se a conexão foi fechada, chama o evento OnDesconecta
            if (conexaoAberta == false)
            {
                if (OnDesconecta != null)
                {
                    foreach (DesconectaDelegate ev in OnDesconecta.GetInvocationList())
                        ev.BeginInvoke(null, null);
                }
            }
        }

        protected void VerificarRecebimentoDados()
        {
            // Reads at most 200 bytes per chunk; any further bytes are picked up on the next pass.
            byte[] dados = new byte[200];
            int ptr = 0;
            try
            {
                while (conexaoAberta == true)
                {
                    //Verifica se exite a dados no stream
                    if (streamDados.DataAvailable == true)
                    {
                        //Recebe todos os dados
                        while (streamDados.DataAvailable == true && ptr < dados.Length)
                        {
                            ptr += streamDados.Read(dados, ptr, dados.Length - ptr);
                        }

                        //Somente chama o evento se houver rotinas registradas
                        if (OnRecebeDados != null)
                        {
                            byte[] dadosRecebidos = new byte[ptr];
                            Array.Copy(dados, dadosRecebidos, ptr);
                            OnRecebeDados(dadosRecebidos);
                        }

                        ptr = 0;
                    }
                    else
                    {
                        //Verifica se a conexão foi fechada
                        VerificaConexao();

                        //Cede passagem para outros threads
                        Thread.Sleep(1);
                    }
                }

                //Fecha o stream
                if (streamDados != null)
                {
                    streamDados.Close();
                }

                //Fecha o cliente
                if (cliente != null)
                {
                    cliente.Close();
                }
            }
            catch (Exception ex)
            {
                //A leitura falhou: a conexão deixa de valer e o cliente é fechado
                conexaoAberta = false;
                if (cliente != null)
                {
                    cliente.Close();
                }

                if (OnExcecao != null)
                {
                    foreach (ExcecaoDelegate ev in OnExcecao.GetInvocationList())
                        ev.BeginInvoke(ex.GetType().FullName, ex.Message, null, null);
                }
            }
        }

        #endregion

        #region PÚBLICOS

        public void Conectar(string host, int porta, int timeOut)
        {
            TimeCount t = new TimeCount();
            bool timeOutOcorre = false;

            try
            {
                cliente = new TcpClient();

                //Configura o ReceiveBufferSize para tamanho do pacote máximo de mensagens para o 
                //protocolo TCP (MTU - Maximum Transmission Unit) descontando os overheads das camadas 
                //de protocolos (UDP não tem overhead portanto é divido por 2). Tanto o .Net framework quanto
                //o .Compact Framework o valor para o TCP/Ethernet está sendo configurado com 16384. 
                //Suspeita-se que esse valor é fixo com o objetivo de evitar erros de incompatibilidade com 
                //outras redes como a Token ring por exemplo.
                cliente.ReceiveBufferSize = 16128; //Configura o para o máximo que o .NetCF aceita

                //Conecta ao modulo
                IAsyncResult result = cliente.BeginConnect(IPAddress.Parse(host), porta, null, null);

                //Aguarda pela conexão. Verifica se ocorre timeOut na conexão
                t.Inicializar();
                // DoEvents keeps a Windows Forms UI responsive while this waits on the calling
                // thread; VerificarTimeOut sleeps 1 ms on each pass.
                while ((!result.IsCompleted) && (timeOutOcorre == false))
                {
                    timeOutOcorre = t.VerificarTimeOut(timeOut);
                    Application.DoEvents();
                }

                if (timeOutOcorre == true)
                {
                    throw new ClienteTCPException(
                        string.Format("Não foi possível estabelecer a conexão com {0}:{1}. Tempo de conexão excedido.",
                        host, porta));
                }

                //Verifica se foi estabelecido a conexão
                if (!cliente.Connected)
                {
                    throw new ClienteTCPException(
                        string.Format("A conexão com {0}:{1} não pode ser estabelecida.", host, porta));
                }

                streamDados = cliente.GetStream();

                //Inicia a thread que verifica os dados recebidos
                conThread = new Thread(new ThreadStart(VerificarRecebimentoDados));
                conThread.IsBackground = true;
                conThread.Name = string.Format("Conexão com: {0}:{1}", host, porta);

                // Set before Start, because the thread's loop exits at once while this is false.
                conexaoAberta = true;

                conThread.Start();
            }
            catch (Exception ex)
            {
                //Fecha o cliente da tentativa que falhou
                if (cliente != null)
                {
                    cliente.Close();
                }
                throw ex;
            }
        }

        /// <summary>
        /// Clears the flag and waits for the receive thread to notice it, close the socket and exit,
        /// so that a new Conectar does not race with it.
        /// </summary>
        public void Desconectar()
        {
            conexaoAberta = false;
            if (conThread != null && conThread != Thread.CurrentThread) conThread.Join(2000);
        }

        public void Enviar(byte[] dados, int qtd)
        {
            //Configura o mutex para garantir que somente um thread por vez envie pelo canal
            mtxEnvio.WaitOne();
            try
            {
                //Verifica se o canal está aberto
                if (conexaoAberta == false || streamDados == null)
                {
                    throw new ClienteTCPException("Não é possível enviar os dados pois a conexão não foi estabelecida");
                }

                //Envia pela rede os dados para o modulo
                try
                {
                    streamDados.Write(dados, 0, qtd);
                }
                catch (Exception)
                {
                    throw;
                }
            }
            finally
            {
                //Libera o thread
                mtxEnvio.ReleaseMutex();
            }
        }

        /// <summary>
        /// Characters outside ASCII are replaced during encoding.
        /// </summary>
        public void Enviar(string dados)
        {
            try
            {
                //Converte a string em bytes ASCII
                ASCIIEncoding encoding = new ASCIIEncoding();
                byte[] bytesDados = encoding.GetBytes(dados);
                Enviar(bytesDados, bytesDados.Length);
            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion
    }
}
