namespace TeesteBootloader
{
	/// <summary>
	/// Results of the bootloader operations; FBootloader shows them as errors 3001 to 3006.
	/// </summary>
	public enum RetornoBootloader
	{
		Sucesso,
		TamanhoBufferExcedido,
		ErroAberturaArquivo,
		ArquivoNaoFoiAberto,
		FalhaImportacaoArquivo,
		ArquivoHexInvalido,
		Timeout,
		FalhaVerificacao
	}

	public delegate void MsgStatusDelegate(string mensagem);

	public delegate void ProgressoDelegate(int atual, int total);
}
