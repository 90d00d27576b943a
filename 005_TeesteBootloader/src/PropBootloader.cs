namespace TeesteBootloader
{
	/// <summary>
	/// What ObterPropriedades reads from the device: bootloader version, PIC model and the erase
	/// page count of that model.
	/// </summary>
	internal struct PropBootloader
	{
		public byte VersaoH;
		public byte VersaoL;
		public string DeviceID;
		public byte PagErase;
	}
}
