using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Brarerix.Net.Protocolo;

namespace Brarerix.Net
{
    /// <summary>
    /// Talks to one turnstile: finds it through its network module (Tibbo) and sends commands on
    /// its TCP data port (ProtocoloPacotes), waiting for the single-byte reply or the answer packet.
    /// </summary>
    public class ProtocoloDados
    {
        public const short PROTO_LOGIN = 0x01;
        public const short PROTO_LOGOUT = 0x02;
        public const short PROTO_INFO = 0x03;
        public const short PROTO_BOOTLOADER = 0x04;

        public const byte LOGIN_NORMAL = 0;
        public const byte LOGIN_MANUTENCAO = 1;

        /// <summary>Data port used when the module does not answer the discovery.</summary>
        public const int PORTA_PADRAO = 3001;
        public const int TEMPO_BUSCA = 1000;
        public const int TIMEOUT = 3000;

        private readonly Tibbo tibbo;
        private readonly ProtocoloPacotes protocolo;
        private readonly int timeout;
        private readonly object objLock = new object();
        private readonly object travaRequisicao = new object();
        private readonly AutoResetEvent respostaRecebida = new AutoResetEvent(false);
        private short protocoloEsperado = -1;
        private PacoteRetornos? retorno;
        private byte[] pacote;

        public ProtocoloDados() : this(new ProtocoloPacotes(), TIMEOUT)
        {
            tibbo = new Tibbo(0);
        }

        /// <summary>
        /// Requests over a packet link that already exists (no network module side), waiting up to
        /// timeout ms for each answer; Liberar stops listening to that link.
        /// </summary>
        public ProtocoloDados(ProtocoloPacotes protocolo, int timeout)
        {
            this.protocolo = protocolo;
            this.timeout = timeout;
            protocolo.OnRecebeRetorno += RecebeRetorno;
            protocolo.OnRecebePacote += RecebePacote;
        }

        public void Liberar()
        {
            protocolo.OnRecebeRetorno -= RecebeRetorno;
            protocolo.OnRecebePacote -= RecebePacote;
        }

        private void RecebeRetorno(PacoteRetornos r)
        {
            lock (objLock) { retorno = r; }
            respostaRecebida.Set();
        }

        private void RecebePacote(short proto, byte[] dados)
        {
            lock (objLock)
            {
                if (proto != protocoloEsperado) return;
                pacote = dados;
            }
            respostaRecebida.Set();
        }

        /// <summary>The packet link, for the commands and events of the caller's own protocol.</summary>
        public ProtocoloPacotes Protocolo
        {
            get { return protocolo; }
        }

        public Tibbo Tibbo
        {
            get { return tibbo; }
        }

        /// <summary>Every module that answers the discovery broadcast, ordered by IP.</summary>
        public TibboInfo[] ListarEquipamentos()
        {
            List<TibboInfo> encontrados = new List<TibboInfo>();
            ModuloLocalizadoDelegate localizado = delegate (TibboInfo info) { lock (encontrados) encontrados.Add(info); };
            tibbo.OnModuloLocalizado += localizado;
            try
            {
                tibbo.ListarModulos(TEMPO_BUSCA, null);
                // The module events are raised through BeginInvoke: let the last ones land.
                Thread.Sleep(200);
            }
            finally
            {
                tibbo.OnModuloLocalizado -= localizado;
            }

            lock (encontrados)
            {
                encontrados.Sort((a, b) => Version.Parse(a.IP).CompareTo(Version.Parse(b.IP)));
                return encontrados.ToArray();
            }
        }

        /// <summary>True while some client holds the data link of the module at ip.</summary>
        public bool VerificarConexaoAtiva(string ip)
        {
            return tibbo.ObterStatusConexaoModulo(ip, TIMEOUT) == StatusConexaoTibbo.Aberta;
        }

        /// <summary>Connects to the data port the module at ip announces.</summary>
        public bool Conectar(string ip)
        {
            TibboInfo info;
            int porta = tibbo.BuscaModulo(ip, TIMEOUT, out info) == TibboRetorno.RETORNO_OK ? info.Porta : PORTA_PADRAO;
            return Conectar(ip, porta);
        }

        public bool Conectar(string ip, int porta)
        {
            try
            {
                protocolo.Conectar(ip, porta, TIMEOUT);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Desconectar()
        {
            protocolo.Desconectar();
        }

        /// <summary>Login in normal mode with the device's password.</summary>
        public PacoteRetornos? Logar(string senha)
        {
            byte[] dados = new byte[1 + senha.Length];
            dados[0] = LOGIN_NORMAL;
            Encoding.ASCII.GetBytes(senha, 0, senha.Length, dados, 1);
            return EnviarComando(PROTO_LOGIN, dados);
        }

        /// <summary>Login in maintenance mode (no password).</summary>
        public bool LogarManutencao()
        {
            return EnviarComando(PROTO_LOGIN, new byte[] { LOGIN_MANUTENCAO }) == PacoteRetornos.ACK;
        }

        public bool Deslogar()
        {
            return EnviarComando(PROTO_LOGOUT, null) == PacoteRetornos.ACK;
        }

        /// <summary>Puts the PIC in bootloader mode; only accepted after a maintenance login.</summary>
        public bool HabilitarBootloader()
        {
            return EnviarComando(PROTO_BOOTLOADER, null) == PacoteRetornos.ACK;
        }

        /// <summary>INFO: firmware major, minor, layout and reader type; null without an answer.</summary>
        public byte[] ObterInformacoes()
        {
            return EnviarConsulta(PROTO_INFO, null);
        }

        /// <summary>Sends a command and waits for its single-byte reply; null when none came in time.</summary>
        public PacoteRetornos? EnviarComando(short proto, byte[] dados)
        {
            PacoteRetornos? r;
            byte[] p;
            Enviar(proto, dados, -1, out r, out p);
            return r;
        }

        /// <summary>
        /// Sends a query and returns the data of the answer packet of the same proto; null when the
        /// device answered with a single byte or not at all.
        /// </summary>
        public byte[] EnviarConsulta(short proto, byte[] dados)
        {
            PacoteRetornos? r;
            return EnviarConsulta(proto, dados, out r);
        }

        /// <summary>As above, with the single-byte reply (BSY, DNY…) when that came instead.</summary>
        public byte[] EnviarConsulta(short proto, byte[] dados, out PacoteRetornos? retorno)
        {
            byte[] p;
            Enviar(proto, dados, proto, out retorno, out p);
            return p;
        }

        /// <summary>One request at a time: each waits for its own answer.</summary>
        private void Enviar(short proto, byte[] dados, short protoResposta, out PacoteRetornos? r, out byte[] p)
        {
            lock (travaRequisicao)
                EnviarAguardar(proto, dados, protoResposta, out r, out p);
        }

        private void EnviarAguardar(short proto, byte[] dados, short protoResposta, out PacoteRetornos? r, out byte[] p)
        {
            lock (objLock)
            {
                retorno = null;
                pacote = null;
                protocoloEsperado = protoResposta;
                respostaRecebida.Reset();
            }

            protocolo.EnviarPacote(proto, dados);

            DateTime limite = DateTime.Now.AddMilliseconds(timeout);
            while (true)
            {
                lock (objLock)
                {
                    if (retorno != null || pacote != null || DateTime.Now >= limite)
                    {
                        r = retorno;
                        p = pacote;
                        protocoloEsperado = -1;
                        return;
                    }
                }
                respostaRecebida.WaitOne(50);
            }
        }
    }
}
