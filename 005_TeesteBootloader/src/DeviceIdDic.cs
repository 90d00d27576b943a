/*
 * Maps device id bytes to two-element entries, a name string and a number, and looks up either
 * element by id. An unknown id gives a fixed text or zero.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace TeesteBootloader
{
	class DeviceIdDic
	{
		SortedList devices;

		public DeviceIdDic()
		{
			devices = new SortedList();
			devices.Add(0x01, new object[2] { "PIC24FJ64GB106", 42 });
			devices.Add(0x03, new object[2] { "PIC24FJ64GB108", 42 });
			devices.Add(0x07, new object[2] { "PIC24FJ64GB110", 42 });
			devices.Add(0x09, new object[2] { "PIC24FJ128GB106", 85 });
			devices.Add(0x0B, new object[2] { "PIC24FJ128GB108", 85 });
			devices.Add(0x0F, new object[2] { "PIC24FJ128GB110", 85 });
			devices.Add(0x11, new object[2] { "PIC24FJ192GB106", 130 });
			devices.Add(0x13, new object[2] { "PIC24FJ192GB108", 130 });
			devices.Add(0x17, new object[2] { "PIC24FJ192GB110", 130 });
			devices.Add(0x19, new object[2] { "PIC24FJ256GB106", 170 });
			devices.Add(0x1B, new object[2] { "PIC24FJ256GB108", 170 });
			devices.Add(0x1F, new object[2] { "PIC24FJ256GB110", 170 });

		}

		public string ObterNomeDispositivo(byte id)
		{
			// The key is cast to int because the keys were added as boxed ints, and comparing a
			// boxed byte against them would throw.
			int indice = devices.IndexOfKey(((int)id));

			if (indice == -1)
				return "Dispositivo desconhecido";

			object[] obj = (object[])devices.GetByIndex(indice);
		

			return (string)obj[0];
		}

		public byte ObterPaginasExclusao(byte id)
		{
			int indice = devices.IndexOfKey(((int)id));

			if (indice == -1)
				return 0;

			object[] obj = (object[])devices.GetByIndex(indice);


			// Every stored number is at most 170, so Convert.ToByte does not overflow.
			return Convert.ToByte((int)obj[1]);
		}
	}
}
