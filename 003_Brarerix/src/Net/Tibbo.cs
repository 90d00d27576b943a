/*
 * Talks to modules over UDP by sending one-letter ASCII commands and waiting for an ASCII reply,
 * all on a single shared UdpClient. Every method sends first, then polls client.Available until a
 * TimeCount limit passes, calling Application.DoEvents between polls so a Windows Forms UI keeps
 * responding on the calling thread. The discovery methods broadcast 'X' and either raise
 * OnModuloLocalizado for each matching reply or return the first match, while the busy flag turns
 * away calls that re-enter through DoEvents. The other methods address one host and map its first
 * reply to a status value; datagrams from any other sender (replies left queued by a search or by
 * an earlier call that timed out) are read and skipped.
 */
using System;
using System.Data;
using System.Text;
using System.Net;
using System.Net.Sockets;
using Brarerix.Util;
using System.Windows.Forms;

namespace Brarerix.Net
{
    public class Tibbo
    {
        /// <summary>
        /// Created in the constructor with broadcast enabled and never bound explicitly; the system
        /// assigns its local port on the first Send, and all replies come back to that port, so any
        /// datagram still queued there is read by whichever method polls next.
        /// </summary>
        UdpClient client;
        int udpPort;

        /// <summary>
        /// Raised through BeginInvoke, so handlers run on a thread-pool thread, not the UI thread,
        /// and may still be running after ListarModulos has returned.
        /// </summary>
        public event ModuloLocalizadoDelegate OnModuloLocalizado;
        /// <summary>
        /// Set while a discovery or BuscaModulo loop runs; because DoEvents can dispatch UI events
        /// that call these methods again, a nested call sees true and returns at once (or returns
        /// 2) instead of starting a second loop on the same socket.
        /// </summary>
        bool busy = false;

        public Tibbo(int udpPort)
        {
            client = new UdpClient();
            client.EnableBroadcast = true;

            // A port of 0 selects the default 32767.
            if (udpPort != 0)
                this.udpPort = udpPort;
            else
                this.udpPort = 32767;
        }

        #region Métodos privados

        /// <summary>
        /// Substring test of the whole reply against each code: a reply containing '12' anywhere
        /// matches the list {'12'}. An empty string in the list matches every reply, because
        /// IndexOf of an empty string returns 0.
        /// </summary>
        private bool VerificaProdutoLista(string produto, string[] lista)
        {
            foreach (string item in lista)
            {
                if (produto.IndexOf(item) >= 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Requires the reply split on '/' to give exactly six fields and compares the fifth and
        /// sixth fields joined together with numeroEquipamento: fields '00' and '17' match '0017'.
        /// Any other field count fails whatever the number.
        /// </summary>
        private bool VerificaNumeroEquipamento(string[] produto, string numeroEquipamento)
        {
            if (produto.Length != 6)
                return false;

            if ((produto[4] + produto[5]) == numeroEquipamento)
                return true;

            return false;
        }

        #endregion
        #region Métodos públicos

        /// <summary>
        /// Broadcasts 'X' and, until tempoBusca passes, turns each reply whose text contains one of
        /// codProduto into a TibboInfo for OnModuloLocalizado; a null or empty codProduto accepts
        /// all replies. Several modules may be reported, and nothing is returned to the caller.
        /// </summary>
        public void ListarModulos(int tempoBusca, string[] codProduto)
        {
            if (busy)
                return;

            busy = true;

            try
            {
                Byte[] sendBytes = new Byte[1];
                sendBytes[0] = Convert.ToByte('X');

                IPEndPoint ep = new IPEndPoint(
                    IPAddress.Parse(RalvoRix.Properties.Settings.Default.EnderecoBroadcast), udpPort);

                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                string returnData = "";
                TimeCount timeCount = new TimeCount();

                try
                {
                    client.Send(sendBytes, 1, ep);
                    timeCount.Inicializar();

                    while (!timeCount.VerificarTimeOut(tempoBusca))
                    {
                        // Polling Available instead of a blocking Receive lets the loop stop at
                        // the timeout and pump UI messages while nothing has arrived.
                        if (client.Available > 0)
                        {
                            // Receive overwrites ep with the sender's address, so the TibboInfo
                            // built below carries the responding module's endpoint rather than the
                            // broadcast address.
                            Byte[] auxBytes = client.Receive(ref ep);
                            returnData = asciiEncoding.GetString(auxBytes);

                            if (codProduto == null || codProduto.Length == 0 ||
                                VerificaProdutoLista(returnData, codProduto))
                            {
                                TibboInfo tibboInfo = new TibboInfo(ep, returnData);

                                if (OnModuloLocalizado != null)
                                    foreach (ModuloLocalizadoDelegate ev in OnModuloLocalizado.GetInvocationList())
                                        ev.BeginInvoke(tibboInfo, null, null);
                            }
                        }
                        else
                            Application.DoEvents();
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
            finally
            {
                // Runs on return and on any exception from Send or Receive, so a failed search
                // never leaves busy set, which would make every later search return at once.
                busy = false;
            }
        }

        /// <summary>
        /// Same broadcast loop as the overload above, but a reply must also pass
        /// VerificaNumeroEquipamento; numeroEquipamento has no empty shortcut, so null matches
        /// nothing and an empty string only replies whose fifth and sixth fields are both empty.
        /// </summary>
        public void ListarModulos(int tempoBusca, string[] codProduto, string numeroEquipamento)
        {
            if (busy)
                return;

            busy = true;

            try
            {
                Byte[] sendBytes = new Byte[1];
                sendBytes[0] = Convert.ToByte('X');

                IPEndPoint ep = new IPEndPoint(
                    IPAddress.Parse(RalvoRix.Properties.Settings.Default.EnderecoBroadcast), udpPort);

                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                string returnData = "";
                TimeCount timeCount = new TimeCount();

                try
                {
                    client.Send(sendBytes, 1, ep);
                    timeCount.Inicializar();

                    while (!timeCount.VerificarTimeOut(tempoBusca))
                    {
                        if (client.Available > 0)
                        {
                            Byte[] auxBytes = client.Receive(ref ep);
                            returnData = asciiEncoding.GetString(auxBytes);

                            if ((codProduto == null || codProduto.Length == 0 ||
                                VerificaProdutoLista(returnData, codProduto)) &&
                                (VerificaNumeroEquipamento(returnData.Split('/'), numeroEquipamento)))
                            {
                                TibboInfo tibboInfo = new TibboInfo(ep, returnData);

                                if (OnModuloLocalizado != null)
                                    foreach (ModuloLocalizadoDelegate ev in OnModuloLocalizado.GetInvocationList())
                                        ev.BeginInvoke(tibboInfo, null, null);
                            }
                        }
                        else
                            Application.DoEvents();
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }
            finally
            {
                busy = false;
            }
        }
        
        /// <summary>
        /// Returns 0 with tibboInfo set to the first broadcast reply whose fifth and sixth
        /// '/'-fields join to numeroEquipamento, 1 when the time runs out, and 2 without sending
        /// when another search is running. A null or empty numeroEquipamento accepts the first
        /// reply of any module; tibboInfo stays null unless 0 is returned.
        /// </summary>
        public int BuscaModulo(int tempoBusca, string numeroEquipamento, out TibboInfo tibboInfo)
        {
            tibboInfo = null;

            if (busy)
                return TibboRetorno.RETORNO_BUSY;

            busy = true;

            try
            {
                Byte[] sendBytes = new Byte[1];
                sendBytes[0] = Convert.ToByte('X');

                IPEndPoint ep = new IPEndPoint(
                    IPAddress.Parse(RalvoRix.Properties.Settings.Default.EnderecoBroadcast), udpPort);

                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                string returnData = "";
                TimeCount timeCount = new TimeCount();

                try
                {
                    client.Send(sendBytes, 1, ep);
                    timeCount.Inicializar();

                    while (!timeCount.VerificarTimeOut(tempoBusca))
                    {
                        if (client.Available > 0)
                        {
                            Byte[] auxBytes = client.Receive(ref ep);
                            returnData = asciiEncoding.GetString(auxBytes);

                            if (numeroEquipamento == null || numeroEquipamento.Length == 0 ||
                                VerificaNumeroEquipamento(returnData.Split('/'), numeroEquipamento))
                            {
                                tibboInfo = new TibboInfo(ep, returnData);
                                // Returning on the first match leaves replies from other modules
                                // queued on the socket.
                                return TibboRetorno.RETORNO_OK; //Módulo encontrado
                            }
                        }
                        else
                            Application.DoEvents();
                    }

                    return TibboRetorno.RETORNO_ERRO; //Nenhum módulo foi encontrado
                }
                catch (Exception)
                {
                    throw;
                }
            }
            finally
            {
                busy = false;
            }
        }

        /// <summary>
        /// Unicast variant: sends 'X' to the given host and takes its first reply, of any content, as
        /// the result, with the same 0, 1 and 2 codes. host must be a literal address that
        /// IPAddress.Parse accepts, not a host name.
        /// </summary>
        public int BuscaModulo(string host, int tempoBusca, out TibboInfo tibboInfo)
        {
            tibboInfo = null;

            if (busy)
                return TibboRetorno.RETORNO_BUSY;

            busy = true;

            try
            {
                Byte[] sendBytes = new Byte[1];
                sendBytes[0] = Convert.ToByte('X');

                IPEndPoint ep = new IPEndPoint(
                    IPAddress.Parse(host), udpPort);

                ASCIIEncoding asciiEncoding = new ASCIIEncoding();
                string returnData = "";
                TimeCount timeCount = new TimeCount();

                try
                {
                    client.Send(sendBytes, 1, ep);
                    timeCount.Inicializar();

                    while (!timeCount.VerificarTimeOut(tempoBusca))
                    {
                        if (client.Available > 0)
                        {
                            Byte[] auxBytes = client.Receive(ref ep);
                            if (!ep.Address.Equals(IPAddress.Parse(host)))
                                continue;
                            returnData = asciiEncoding.GetString(auxBytes);

                            tibboInfo = new TibboInfo(ep, returnData);
                            return TibboRetorno.RETORNO_OK; //Módulo encontrado
                        }
                        else
                            Application.DoEvents();
                    }

                    return TibboRetorno.RETORNO_ERRO; //Nenhum módulo foi encontrado
                }
                catch (Exception)
                {
                    throw;
                }
            }
            finally
            {
                busy = false;
            }
        }

        /// <summary>
        /// Sends 'X' to one host and reads the StatusConexao that TibboInfo takes from its first
        /// reply: exactly 'Aberta' gives Aberta, any other value Fechada, and no reply before
        /// timeOut gives SemResposta.
        /// </summary>
        public StatusConexaoTibbo ObterStatusConexaoModulo(string host, int timeOut)
        {
            IPEndPoint ep = new IPEndPoint(IPAddress.Parse(host), udpPort);
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();

            Byte[] sendBytes = new Byte[1];
            TimeCount timeCount = new TimeCount();

            string returnData = "";
            sendBytes[0] = Convert.ToByte('X');
            timeCount.Inicializar();
            client.Send(sendBytes, sendBytes.Length, ep);

            while (!timeCount.VerificarTimeOut(timeOut))
            {
                if (client.Available > 0)
                {
                    Byte[] receiveBytes = client.Receive(ref ep);
                    if (!ep.Address.Equals(IPAddress.Parse(host)))
                        continue;
                    returnData = asciiEncoding.GetString(receiveBytes);

                    TibboInfo tibboAux = new TibboInfo(ep, returnData);

                    if (tibboAux.StatusConexao == "Aberta")
                        return StatusConexaoTibbo.Aberta;
                    else
                        return StatusConexaoTibbo.Fechada;
                }
                else
                    Application.DoEvents();
            }

            return StatusConexaoTibbo.SemResposta;            
        }

        /// <summary>
        /// Sends 'U' and returns the first '/'-separated field of the reply without its first
        /// character, so the reply 'Kabc/def' yields 'abc'; an empty string means no reply arrived
        /// within timeOut.
        /// </summary>
        public string ObterIPModuloConectado(string host, int timeOut)
        {
            IPEndPoint ep = new IPEndPoint(IPAddress.Parse(host), udpPort);
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();

            Byte[] sendBytes = new Byte[1];
            TimeCount timeCount = new TimeCount();

            string returnData = "";
            sendBytes[0] = Convert.ToByte('U');
            timeCount.Inicializar();
            client.Send(sendBytes, sendBytes.Length, ep);

            while (!timeCount.VerificarTimeOut(timeOut))
            {
                if (client.Available > 0)
                {
                    Byte[] receiveBytes = client.Receive(ref ep);
                    if (!ep.Address.Equals(IPAddress.Parse(host)))
                        continue;
                    returnData = asciiEncoding.GetString(receiveBytes);

                    string[] tibboInfo = returnData.Split('/');
                    return tibboInfo[0].Substring(1);
                }
                else
                    Application.DoEvents();
            }

            return "";
        }

        /// <summary>
        /// The command is 'L' followed by the password in ASCII, e.g. senha '1234' is sent as
        /// 'L1234'. The first character of a reply decides: 'A' OK, 'R' Ocupado, 'D' SenhaInvalida.
        /// </summary>
        public RetornoLoginTibbo Login(string host, string senha, int timeOut)
        {
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();

            IPEndPoint ep = new IPEndPoint(IPAddress.Parse(host), udpPort);
            TimeCount timeCount = new TimeCount();

            senha = 'L' + senha;
            Byte[] sendBytes = asciiEncoding.GetBytes(senha);

            client.Send(sendBytes, sendBytes.Length, ep);
            timeCount.Inicializar();

            while (!timeCount.VerificarTimeOut(timeOut))
            {
                if (client.Available > 0)
                {
                    Byte[] receiveBytes = client.Receive(ref ep);
                    if (!ep.Address.Equals(IPAddress.Parse(host)))
                        continue;
                    string returnData = asciiEncoding.GetString(receiveBytes);

                    switch (returnData[0])
                    {
                        case 'A':
                            return RetornoLoginTibbo.OK;

                        case 'R':
                            return RetornoLoginTibbo.Ocupado;

                        case 'D':
                            return RetornoLoginTibbo.SenhaInvalida;
                        // Replies starting with any other character are ignored and the loop keeps
                        // waiting for one of the three until timeOut, which then gives
                        // SemResposta.
                        default:
                            break;
                    }
                }
                else
                    Application.DoEvents();
            }

            return RetornoLoginTibbo.SemResposta;
        }

        /// <summary>
        /// Sends 'O' and maps the first character of the first reply: 'A' OK, 'D' Rejeitado.
        /// </summary>
        public RetornoLogoutTibbo Logout(string host, int timeOut)
        {
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();

            IPEndPoint ep = new IPEndPoint(IPAddress.Parse(host), udpPort);
            TimeCount timeCount = new TimeCount();

            Byte[] sendBytes = asciiEncoding.GetBytes("O");

            client.Send(sendBytes, sendBytes.Length, ep);
            timeCount.Inicializar();

            while (!timeCount.VerificarTimeOut(timeOut))
            {
                if (client.Available > 0)
                {
                    Byte[] receiveBytes = client.Receive(ref ep);
                    if (!ep.Address.Equals(IPAddress.Parse(host)))
                        continue;
                    string returnData = asciiEncoding.GetString(receiveBytes);

                    switch (returnData[0])
                    {
                        case 'A':
                            return RetornoLogoutTibbo.OK;

                        case 'D':
                            return RetornoLogoutTibbo.Rejeitado;

                        // Unlike Login, any other reply ends the wait at once and is reported as
                        // SemResposta, the same value as a timeout.
                        default:
                            return RetornoLogoutTibbo.SemResposta;
                    }
                }
                else
                    Application.DoEvents();
            }

            return RetornoLogoutTibbo.SemResposta;
        }

        /// <summary>
        /// Sends 'E'; only a reply starting with 'D' is reported, as Rejeitado, and other replies
        /// are read and discarded. The method therefore waits the full timeOut unless rejected, and
        /// SemResposta is also the result when the module replied with anything other than 'D'.
        /// </summary>
        public RetornoRebootTibbo Reboot(string host, int timeOut)
        {
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();

            IPEndPoint ep = new IPEndPoint(IPAddress.Parse(host), udpPort);
            TimeCount timeCount = new TimeCount();

            Byte[] sendBytes = asciiEncoding.GetBytes("E");

            client.Send(sendBytes, sendBytes.Length, ep);
            timeCount.Inicializar();

            while (!timeCount.VerificarTimeOut(timeOut))
            {
                if (client.Available > 0)
                {
                    Byte[] receiveBytes = client.Receive(ref ep);
                    if (!ep.Address.Equals(IPAddress.Parse(host)))
                        continue;
                    string returnData = asciiEncoding.GetString(receiveBytes);

                    if (returnData[0] == 'D')
                        return RetornoRebootTibbo.Rejeitado;
                }
                else
                    Application.DoEvents();
            }

            return RetornoRebootTibbo.SemResposta;
        }

        #endregion
    }
}
