namespace TeesteBootloader
{
	/// <summary>
	/// A 24-bit PIC program memory address (instruction word address, half the .hex byte
	/// address), split into the three bytes the bootloader commands carry.
	/// </summary>
	internal struct EnderecamentoMCUPic
	{
		public byte LSWl;
		public byte LSWh;
		public byte MSWl;

		public EnderecamentoMCUPic(int enderecoPalavra)
		{
			LSWl = (byte)enderecoPalavra;
			LSWh = (byte)(enderecoPalavra >> 8);
			MSWl = (byte)(enderecoPalavra >> 16);
		}
	}
}
