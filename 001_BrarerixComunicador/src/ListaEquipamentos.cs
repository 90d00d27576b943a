/*
 * Keeps the devices in a list locked on itself, so COM callers on different threads see a
 * consistent count, index and membership. Adding checks the number and IP text and refuses
 * duplicates; removing first disconnects a connected device and drops it only when that works.
 */
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using Brarerix.Comunicador.ActiveX;

namespace Brarerix.Comunicador
{
    /// <summary>
    /// The devices the program works with, in the order they were added.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class ListaEquipamentos : IListaEquipamento
    {
        private readonly Comunicador comunicador;
        private readonly List<Equipamento> equipamentos = new List<Equipamento>();

        internal ListaEquipamentos(Comunicador comunicador)
        {
            this.comunicador = comunicador;
        }

        public int QuantidadeEquipamentos
        {
            get { lock (equipamentos) return equipamentos.Count; }
        }

        public Equipamento this[int index]
        {
            get { lock (equipamentos) return equipamentos[index]; }
        }

        /// <summary>
        /// Number of 1 to 4 digits (19), an IPv4 address (20), neither already in the list (22).
        /// </summary>
        public int AdicionarEquipamento(string numeroEquipamento, string ip, short porta, out int indice)
        {
            indice = -1;
            // A null log means the library has not been set up, so nothing is checked or added.
            if (comunicador.Log == null)
                return RetornoDefs.ERRO_DLL_NAO_INICIALIZADA;
            if (string.IsNullOrEmpty(numeroEquipamento) || numeroEquipamento.Length > 4 || !EhNumero(numeroEquipamento))
                return RetornoDefs.ERRO_NE_INVALIDO;

            IPAddress endereco;
            // The four-part check is needed because IPAddress.TryParse also accepts shorter forms
            // such as "10.1", a bare integer or IPv6 text.
            if (string.IsNullOrEmpty(ip) || ip.Split('.').Length != 4 || !IPAddress.TryParse(ip, out endereco))
                return RetornoDefs.ERRO_IP_INVALIDO;

            lock (equipamentos)
            {
                // Number and IP are compared as exact text, and the check shares the lock with
                // Add, so two concurrent calls cannot both pass with the same device.
                if (equipamentos.Exists(e => e.NumeroEquipamento == numeroEquipamento || e.Ip == ip))
                    return RetornoDefs.ERRO_EQUIPAMENTO_EXISTENTE;

                equipamentos.Add(new Equipamento(numeroEquipamento, ip, porta, comunicador));
                // The new device is last, so its index is Count - 1; later removals can shift it.
                indice = equipamentos.Count - 1;
            }
            if (comunicador.Log != null)
                comunicador.Log.AdicionarInformacao(string.Format("Equipamento {0} ({1}:{2}) adicionado.", numeroEquipamento, ip, porta));
            return RetornoDefs.RETORNO_OK;
        }

        /// <summary>Disconnects and removes the device; 24 for an index not in the list.</summary>
        public int RemoverEquipamento(int indice)
        {
            Equipamento equipamento;
            lock (equipamentos)
            {
                if (indice < 0 || indice >= equipamentos.Count)
                    return RetornoDefs.ERRO_EQUIPAMENTO_NAOLOCALIZADO;
                equipamento = equipamentos[indice];
            }

            // No lock is held here, so a slow disconnect does not block other callers; a device
            // whose disconnect fails stays in the list.
            if (equipamento.Status == StatusEquipamento.Conectado && equipamento.Desconectar() != RetornoDefs.RETORNO_OK)
                return RetornoDefs.ERRO_REMOVER_EQUIPAMENTO;

            // Removed by reference, since the index may have shifted while the lock was released.
            lock (equipamentos)
                equipamentos.Remove(equipamento);
            if (comunicador.Log != null)
                comunicador.Log.AdicionarInformacao(string.Format("Equipamento {0} removido.", equipamento.NumeroEquipamento));
            return RetornoDefs.RETORNO_OK;
        }

        /// <summary>Index of the device with that number, -1 when none.</summary>
        public int IndiceEquipamento(string numeroEquipamento)
        {
            lock (equipamentos)
                return equipamentos.FindIndex(e => e.NumeroEquipamento == numeroEquipamento);
        }

        /// <summary>
        /// Only the ASCII digits 0 to 9 pass; an empty string would pass too, but the caller
        /// refuses it first.
        /// </summary>
        private static bool EhNumero(string texto)
        {
            foreach (char c in texto)
            {
                if (c < '0' || c > '9')
                    return false;
            }
            return true;
        }
    }
}
