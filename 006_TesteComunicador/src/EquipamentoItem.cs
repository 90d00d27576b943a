/*
 * Holds one device's number, IP, port, connection and IP status as text, and shows the number
 * wherever the item is displayed.
 */
using System;

namespace Teste_Comunicador
{
	/// <summary>
	/// Summary description for EquipamentoItem.
	/// </summary>
	internal struct EquipamentoItem
	{
		public String NumEquipamento;
		public String Ip;
		public String Porta;
		public String Conexao;
		public String StatusIP;

		public override string ToString()
		{
			return NumEquipamento;
		}
	}
}
