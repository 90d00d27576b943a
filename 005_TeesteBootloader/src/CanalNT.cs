/*
 * Opens a TCP connection and starts a background thread that hands each received byte, in arrival
 * order, to the inherited protocol parser. Sends write straight to the stream, so Conectar must
 * run first.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace TeesteBootloader
{
	/// <summary>
	/// Bootloader channel over TCP: every byte received goes to the protocol's parser.
	/// </summary>
	class CanalNT : CanalComunicacao
	{
		private readonly string ip;
		private readonly int porta;
		private TcpClient cliente;
		private NetworkStream stream;

		public CanalNT(string ip, int porta)
		{
			this.ip = ip;
			this.porta = porta;
		}

		public override void Conectar()
		{
			cliente = new TcpClient();
			cliente.Connect(ip, porta);
			stream = cliente.GetStream();
			Thread leitura = new Thread(Receber);
			leitura.IsBackground = true;
			// The thread gets the stream as an argument, so it keeps reading its own connection
			// even if the fields are replaced.
			leitura.Start(stream);
		}

		public override void Desconectar()
		{
			if (cliente != null)
				cliente.Close();
			cliente = null;
		}

		protected override void EnviarDados(byte[] buffer, int offset, int count)
		{
			stream.Write(buffer, offset, count);
		}

		private void Receber(object s)
		{
			NetworkStream entrada = (NetworkStream)s;
			byte[] buffer = new byte[1024];
			try
			{
				int lidos;
				// Read returns 0 when the peer closes, which ends the loop; Desconectar closing
				// the client makes it throw, and the catch below absorbs that.
				while ((lidos = entrada.Read(buffer, 0, buffer.Length)) > 0)
				{
					for (int i = 0; i < lidos; i++)
						protocolo.RecebeDado(buffer[i]);
				}
			}
			catch (Exception)
			{
				// The link was closed.
			}
		}
	}
}
