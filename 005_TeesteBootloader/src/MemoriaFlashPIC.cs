using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace TeesteBootloader
{
	/// <summary>
	/// The flash image of an Intel HEX firmware file, built from its data (00), end of file (01) and
	/// extended linear address (04) records. The image is handed on as 16-byte records: each group of
	/// 16 is one whole PIC row (64 instructions, 256 .hex bytes) at its own row address, with 0xFF
	/// where the file sets no byte. Rows that the file does not touch are not handed on.
	/// </summary>
	internal class MemoriaFlashPIC
	{
		private const byte REG_DADOS = 0x00;
		private const byte REG_FIM = 0x01;
		private const byte REG_ENDERECO_LINEAR = 0x04;

		private const int TAMANHO_LINHA = 256;
		private const int TAMANHO_REGISTRO = 16;

		/// <summary>The rows of the image by .hex byte address.</summary>
		private readonly SortedDictionary<int, byte[]> linhasFlash = new SortedDictionary<int, byte[]>();
		private readonly List<int> enderecos = new List<int>();
		private readonly List<byte[]> registros = new List<byte[]>();

		public RetornoBootloader Importar(string nomeArquivo)
		{
			linhasFlash.Clear();
			enderecos.Clear();
			registros.Clear();

			string[] linhas;
			try
			{
				if (!File.Exists(nomeArquivo))
					return RetornoBootloader.ErroAberturaArquivo;
				linhas = File.ReadAllLines(nomeArquivo);
			}
			catch (IOException)
			{
				return RetornoBootloader.FalhaImportacaoArquivo;
			}
			catch (Exception)
			{
				return RetornoBootloader.ErroAberturaArquivo;
			}

			int enderecoBase = 0;
			foreach (string texto in linhas)
			{
				string linha = texto.Trim();
				if (linha.Length == 0)
					continue;

				byte[] bytes = ConverterLinha(linha);
				if (bytes == null || bytes.Length < 5 || bytes.Length != bytes[0] + 5)
					return RetornoBootloader.ArquivoHexInvalido;

				byte soma = 0;
				foreach (byte b in bytes)
					soma += b;
				if (soma != 0)
					return RetornoBootloader.ArquivoHexInvalido;

				int endereco = (bytes[1] << 8) | bytes[2];
				byte[] dados = new byte[bytes[0]];
				Array.Copy(bytes, 4, dados, 0, dados.Length);

				switch (bytes[3])
				{
					case REG_DADOS:
						for (int i = 0; i < dados.Length; i++)
							GravarByte(enderecoBase + endereco + i, dados[i]);
						break;
					case REG_ENDERECO_LINEAR:
						if (dados.Length != 2)
							return RetornoBootloader.ArquivoHexInvalido;
						enderecoBase = ((dados[0] << 8) | dados[1]) << 16;
						break;
					case REG_FIM:
						DividirRegistros();
						return RetornoBootloader.Sucesso;
					default:
						return RetornoBootloader.ArquivoHexInvalido;
				}
			}

			// No end-of-file record.
			return RetornoBootloader.ArquivoHexInvalido;
		}

		public int ObterQtdRegistros()
		{
			return registros.Count;
		}

		/// <summary>The PIC address of a record: its .hex byte address halved.</summary>
		public EnderecamentoMCUPic ObterEndereco(int indice)
		{
			return new EnderecamentoMCUPic(enderecos[indice] / 2);
		}

		public byte[] ObterRegistro(int indice)
		{
			return registros[indice];
		}

		private void GravarByte(int endereco, byte valor)
		{
			int inicioLinha = endereco - endereco % TAMANHO_LINHA;
			byte[] linha;
			if (!linhasFlash.TryGetValue(inicioLinha, out linha))
			{
				linha = new byte[TAMANHO_LINHA];
				for (int i = 0; i < linha.Length; i++)
					linha[i] = 0xFF;
				linhasFlash.Add(inicioLinha, linha);
			}
			linha[endereco - inicioLinha] = valor;
		}

		private void DividirRegistros()
		{
			foreach (KeyValuePair<int, byte[]> linha in linhasFlash)
			{
				for (int i = 0; i < TAMANHO_LINHA; i += TAMANHO_REGISTRO)
				{
					byte[] registro = new byte[TAMANHO_REGISTRO];
					Array.Copy(linha.Value, i, registro, 0, TAMANHO_REGISTRO);
					enderecos.Add(linha.Key + i);
					registros.Add(registro);
				}
			}
		}

		private static byte[] ConverterLinha(string linha)
		{
			if (linha[0] != ':' || linha.Length % 2 != 1)
				return null;

			byte[] bytes = new byte[(linha.Length - 1) / 2];
			for (int i = 0; i < bytes.Length; i++)
			{
				if (!byte.TryParse(linha.Substring(1 + 2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out bytes[i]))
					return null;
			}
			return bytes;
		}
	}
}
