using System;
using System.Threading;
using Brarerix.Comunicador;
using Brarerix.LogEventos;
using Brarerix.Net;
using Brarerix.Net.Protocolo;

namespace RalvoRix.Framework.Biometria
{
    /// <summary>
    /// The reader's packets tunnelled through the turnstile's data link under one proto: sends a
    /// packet and waits for the answer packet of the same proto, or a single-byte refusal.
    /// </summary>
    class CanalLeitorBio
    {
        private readonly byte protoTunel;
        private readonly object trava = new object();
        private readonly AutoResetEvent respostaRecebida = new AutoResetEvent(false);
        private ProtocoloPacotes protocolo;
        private int tempoEspera;
        private byte[] resposta;
        private PacoteRetornos? retorno;
        private bool aguardando;

        internal CanalLeitorBio(byte protoTunel)
        {
            this.protoTunel = protoTunel;
        }

        internal Log LogEventos { get; private set; }
        internal string NumeroEquipamento { get; private set; }

        internal void Configurar(ProtocoloPacotes protocolo, int tempoEspera, string numeroEquipamento, Log logEventos)
        {
            this.protocolo = protocolo;
            this.tempoEspera = tempoEspera;
            NumeroEquipamento = numeroEquipamento;
            LogEventos = logEventos;
            protocolo.OnRecebePacote += RecebePacote;
            protocolo.OnRecebeRetorno += RecebeRetorno;
        }

        internal void Finalizar()
        {
            if (protocolo == null)
                return;
            protocolo.OnRecebePacote -= RecebePacote;
            protocolo.OnRecebeRetorno -= RecebeRetorno;
            protocolo = null;
        }

        /// <summary>
        /// Sends the reader packet and returns 0 with the reader's answer, 34 when the device is busy,
        /// 3 when nothing came back in time, 2 for any other refusal.
        /// </summary>
        internal int Enviar(byte[] pacote, out byte[] respostaLeitor)
        {
            respostaLeitor = null;
            lock (trava)
            {
                resposta = null;
                retorno = null;
                aguardando = true;
                respostaRecebida.Reset();
            }
            try
            {
                protocolo.EnviarPacote(protoTunel, pacote);
                DateTime limite = DateTime.Now.AddMilliseconds(tempoEspera);
                while (true)
                {
                    lock (trava)
                    {
                        if (resposta != null)
                        {
                            respostaLeitor = resposta;
                            return RetornoDefs.RETORNO_OK;
                        }
                        if (retorno != null)
                            return retorno == PacoteRetornos.BSY ? RetornoDefs.ERRO_EQUIPAMENTO_OCUPADO : RetornoDefs.ERRO;
                        if (DateTime.Now >= limite)
                            return RetornoDefs.TIMEOUT;
                    }
                    respostaRecebida.WaitOne(50);
                }
            }
            finally
            {
                lock (trava)
                    aguardando = false;
            }
        }

        private void RecebePacote(short proto, byte[] dados)
        {
            if (proto != protoTunel)
                return;
            lock (trava)
            {
                if (!aguardando)
                    return;
                resposta = dados;
            }
            respostaRecebida.Set();
        }

        private void RecebeRetorno(PacoteRetornos r)
        {
            lock (trava)
            {
                if (!aguardando)
                    return;
                retorno = r;
            }
            respostaRecebida.Set();
        }
    }
}
