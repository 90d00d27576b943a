/*
 * Sends bootloader packets through a transport that subclasses supply, and can wait for a reply.
 * The constructor creates one ProtocoloBootloader and subscribes ReceberPacote to it. Each decoded
 * packet stores its payload and sets respostaRecebida, which EnviarPacoteSincrono polls after
 * every send.
 */
using Brarerix.Util;

namespace TeesteBootloader
{
	abstract class CanalComunicacao
	{
		protected bool respostaRecebida;
		protected ProtocoloBootloader protocolo;

		public abstract void Conectar();
		public abstract void Desconectar();

		byte[] pacoteRecebido;
		/// <summary>
		/// Holds the payload of the last valid packet and is not cleared before a new send, so
		/// after a Timeout it still holds an earlier reply.
		/// </summary>
		public byte[] PacoteRecebido { get { return pacoteRecebido; } }

		protected abstract void EnviarDados(byte[] buffer, int offset, int count);

		public CanalComunicacao()
		{
			// Inicializa o protocolo
			protocolo = new ProtocoloBootloader();
			protocolo.OnRecebeDados += new RecebeDadoBootDelegate(ReceberPacote);
		}

		/// <summary>
		/// The command byte is ignored, so any valid packet ends the wait in EnviarPacoteSincrono.
		/// </summary>
		private void ReceberPacote(byte comando, byte[] dados)
		{
			pacoteRecebido = dados;
			respostaRecebida = true;
		}

		public void EnviarPacoteAssincrono(byte comando, byte[] campos, byte[] dados)
		{
			protocolo.PrepararPacote(comando);

			if (campos != null) {
				foreach(byte b in campos)
					protocolo.AdicionarDadoEnvio(b);
			}

			if(dados != null)
			{
				foreach (byte b in dados)
					protocolo.AdicionarDadoEnvio(b);
			}

			byte[] buff =  protocolo.ObterPacoteEnvio();

			// envia dados pela porta

			this.EnviarDados(buff, 0, buff.Length);
		}

		public RetornoBootloader EnviarPacoteSincrono(byte comando, byte[] campos, byte[] dados, int tentativas, int timeout)
		{
			RetornoBootloader resultado;

			// The do-while sends at least once even when tentativas is 0 or negative. With
			// tentativas 3 and no reply, it sends three times and returns Timeout.
			do
			{
				respostaRecebida = false;
				EnviarPacoteAssincrono(comando, campos, dados);

				TimeCount t;
				t = new TimeCount();
				t.Inicializar();
				bool timeOut = false;

				while (!respostaRecebida && !timeOut)
				{
					timeOut = t.VerificarTimeOut(timeout);
				}

				if (timeOut)
					resultado = RetornoBootloader.Timeout;
				else
					resultado = RetornoBootloader.Sucesso;

				tentativas--;

			} while (resultado != RetornoBootloader.Sucesso && tentativas > 0);

			return resultado;
		}

		public RetornoBootloader EnviarPacoteSincrono(byte comando, byte[] campos, byte[] dados, int tentativas)
		{
			// Default timeout of 10000 ms.
			return EnviarPacoteSincrono(comando, campos, dados, tentativas, 10000);
		}
	}
}
