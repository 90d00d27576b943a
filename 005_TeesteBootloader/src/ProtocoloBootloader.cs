/*
 * Frames bootloader packets for sending and decodes received bytes back into packets. A frame is
 * two 0x55 start bytes, the command, the data, a checksum and 0x04. Any data or checksum byte
 * equal to one of the three control bytes is preceded by 0x05. To send, call PrepararPacote, then
 * AdicionarDadoEnvio per byte, then ObterPacoteEnvio once. RecebeDado runs a state machine one
 * byte at a time and raises OnRecebeDados for each packet whose checksum matches.
 */
using System;

namespace TeesteBootloader
{
	public delegate void RecebeDadoBootDelegate(byte comando, byte[] dados);

	public class ProtocoloBootloader
	{
		//caracteres de controle do protocolo
		private const byte BOOT_CHR_STX = 0x55;
		private const byte BOOT_CHR_ETX = 0x04;
		private const byte BOOT_CHR_DLE = 0x05;

		//comandos suportados pelo boot
		public const byte BOOT_CMD_VERSAO = 0;
		public const byte BOOT_CMD_LE_FLASH = 1;
		public const byte BOOT_CMD_ESCREVE_FLASH = 2;
		public const byte BOOT_CMD_APAGA_FLASH = 3;
		public const byte BOOT_CMD_VALIDA_FLASH = 8;
		public const byte BOOT_CMD_REINICIA = 0;

		//local onde o pacote serte montado
		private byte[] pacoteEnvio;
		private int idxPacoteEnvio;

		private int checkSumEnvio;

		//quantidade de dados colocadas dentro do buffer
		private int tamDadosEnvio;

		//estados do receptor
		private const byte BOOT_RX_PRONTO = 0;
		private const byte BOOT_RX_AGUARDANDO_INICIO = 1;
		private const byte BOOT_RX_RECEBENDO_DADOS = 2;
		private const byte BOOT_RX_RECEBENDO_DADO_ESP = 3;

		//onde os dados serão recebidos
		private byte[] dadosRecebidos;
		private int idxDadosRecebidos;
		private int checkSumRecepcao;
		private byte checkSumEsperado;
		private int tamDadosRecebidos;

		private byte statusRecepcao;

		public event RecebeDadoBootDelegate OnRecebeDados;

		public ProtocoloBootloader()
		{
			pacoteEnvio = new byte[1024];
			dadosRecebidos = new byte[1024];

			statusRecepcao = BOOT_RX_PRONTO;
		}

		public void PrepararPacote(byte comando)
		{
			pacoteEnvio[0] = BOOT_CHR_STX;
			pacoteEnvio[1] = BOOT_CHR_STX;
			pacoteEnvio[2] = comando;

			// The checksum starts from the command byte, so it covers the command and the data but
			// not the start bytes.
			checkSumEnvio = comando;
			idxPacoteEnvio = 3;
			tamDadosEnvio = 0;
		}

		public RetornoBootloader AdicionarDadoEnvio(byte dado)
		{
			// Data is capped at 261 bytes, and a byte past the cap is dropped. Even fully escaped,
			// a frame then stays near 528 bytes, inside the 1024-byte buffer.
			if (tamDadosEnvio >= 261)
				return RetornoBootloader.TamanhoBufferExcedido;

			// The escape byte goes into the frame but not into the checksum or the data count, so
			// both sides sum only unescaped values.
			if (dado == BOOT_CHR_STX || dado == BOOT_CHR_ETX || dado == BOOT_CHR_DLE)
				pacoteEnvio[idxPacoteEnvio++] = BOOT_CHR_DLE;

			if (tamDadosEnvio >= 261)
				return RetornoBootloader.TamanhoBufferExcedido;


			pacoteEnvio[idxPacoteEnvio++] = dado;
			checkSumEnvio += dado;

			tamDadosEnvio++;

			return RetornoBootloader.Sucesso;
		}

		public byte[] ObterPacoteEnvio()
		{
			// Negating the low byte of the sum makes command, data and checksum add to zero modulo
			// 256. For example, command 0x01 with data 0x10 sums to 0x11 and gives checksum 0xEF.
			byte b = (byte)(checkSumEnvio & 0xFF);

			// complemento de dois
			b = (byte)(~b + 1);

			if (b == BOOT_CHR_STX || b == BOOT_CHR_ETX || b == BOOT_CHR_DLE)
				pacoteEnvio[idxPacoteEnvio++] = BOOT_CHR_DLE;

			pacoteEnvio[idxPacoteEnvio++] = b;
			pacoteEnvio[idxPacoteEnvio++] = BOOT_CHR_ETX;

			// A copy is returned because the next PrepararPacote overwrites the shared buffer. A
			// second call without PrepararPacote would append another checksum and terminator.
			byte[] resposta = new byte[idxPacoteEnvio];

			Array.Copy(pacoteEnvio, resposta, idxPacoteEnvio);

			return resposta;
		}

		public void RecebeDado(byte dado)
		{
			byte[] pacote;

			switch (statusRecepcao)
			{
				//aguarda começo do pacote (byte 0x55)
				case BOOT_RX_PRONTO:
					if (dado == BOOT_CHR_STX)
					{
						checkSumRecepcao = 0;
						tamDadosRecebidos = 0;

						// Starts at -1 because every store pre-increments, so the command lands at
						// index 0.
						idxDadosRecebidos = -1;

						statusRecepcao = BOOT_RX_AGUARDANDO_INICIO;
					}
					break;

				case BOOT_RX_AGUARDANDO_INICIO:
					if (dado == BOOT_CHR_STX)
						statusRecepcao = BOOT_RX_RECEBENDO_DADOS;
					break;

				case BOOT_RX_RECEBENDO_DADOS:
					switch (dado)
					{
						case BOOT_CHR_STX:
							//houve impacto na linha, resincroniza
							checkSumRecepcao = 0;
							tamDadosRecebidos = 0;

							idxDadosRecebidos = -1;

							// Only one more 0x55 is needed, since this one counts as the first
							// start byte of a new header.
							statusRecepcao = BOOT_RX_AGUARDANDO_INICIO;
							break;

						//termino do pacote
						case BOOT_CHR_ETX:
							//se checksum inválido, descarta o pacote
							if (tamDadosRecebidos >= 2 && !(checkSumEsperado != dadosRecebidos[idxDadosRecebidos]))
							{
								//copia o pacote recebido
								pacote = new byte[tamDadosRecebidos - 2];
								// Copying starts at index 1, which leaves out the command at index
								// 0 and the checksum at the end. That is why at least two bytes
								// are required.
								Array.Copy(dadosRecebidos, 1, pacote, 0, pacote.Length);

								//chama o evento, informando o recebimento do dado
								if (OnRecebeDados != null)
								{
									OnRecebeDados(dadosRecebidos[0], pacote);
								}
							}

							statusRecepcao = BOOT_RX_PRONTO;
							break;

						case BOOT_CHR_DLE:
							statusRecepcao = BOOT_RX_RECEBENDO_DADO_ESP;
							break;

						//qualquer outro caracter, recebe normalmente
						default:
							//pacote maior que o buffer de recepção, descarta
							if (idxDadosRecebidos + 1 >= dadosRecebidos.Length)
							{
								// The packet is dropped, and bytes are ignored until the next
								// 0x55.
								statusRecepcao = BOOT_RX_PRONTO;
								break;
							}

							tamDadosRecebidos++;

							// This is computed before the byte is added, so when 0x04 arrives it
							// holds the negated sum of every byte except the last one, the
							// checksum. For 01 10 EF it ends as 0xEF and matches.
							checkSumEsperado = (byte)(checkSumRecepcao & 0xFF);

							//complemento de 2
							checkSumEsperado = (byte)(~checkSumEsperado + 1);

							checkSumRecepcao += dado;

							dadosRecebidos[++idxDadosRecebidos] = dado;
							break;
					}
					break;

				case BOOT_RX_RECEBENDO_DADO_ESP:
					//pacote maior que o buffer de recepção, descarta
					if (idxDadosRecebidos + 1 >= dadosRecebidos.Length)
					{
						statusRecepcao = BOOT_RX_PRONTO;
						break;
					}

					// The byte after 0x05 is stored and summed as plain data even when it equals a
					// control byte.
					tamDadosRecebidos++;

					checkSumEsperado = (byte)(checkSumRecepcao & 0xFF);

					//complemento de 2
					checkSumEsperado = (byte)(~checkSumEsperado + 1);

					checkSumRecepcao += dado;

					dadosRecebidos[++idxDadosRecebidos] = dado;
					statusRecepcao = BOOT_RX_RECEBENDO_DADOS;
					break;
			}
		}

	}

}
