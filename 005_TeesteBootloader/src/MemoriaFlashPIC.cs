using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace TeesteBootloader
{
	/// <summary>
	/// The data records of an Intel HEX firmware file: data (00), end of file (01) and extended
	/// linear address (04) records. Each data record keeps its full byte address.
	/// </summary>
	internal class MemoriaFlashPIC
	{
		private const byte REG_DADOS = 0x00;
		private const byte REG_FIM = 0x01;
		private const byte REG_ENDERECO_LINEAR = 0x04;

		private readonly List<int> enderecos = new List<int>();
		private readonly List<byte[]> registros = new List<byte[]>();

		public RetornoBootloader Importar(string nomeArquivo)
		{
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
						enderecos.Add(enderecoBase + endereco);
						registros.Add(dados);
						break;
					case REG_ENDERECO_LINEAR:
						if (dados.Length != 2)
							return RetornoBootloader.ArquivoHexInvalido;
						enderecoBase = ((dados[0] << 8) | dados[1]) << 16;
						break;
					case REG_FIM:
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
