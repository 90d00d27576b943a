/*
 * Entry contract for COM hosts: initialization with an optional log path, terminal discovery, and
 * the terminal list.
 */
using System.Runtime.InteropServices;

namespace Brarerix.Comunicador.ActiveX
{
    public interface IComunicador
    {
        int Inicializar([Optional] ref string caminhoNomeLog);
        int LocalizarEquipamentos(out string listaEquipamentos);
        ListaEquipamentos ListaEquipamentos { get; }
    }
}
