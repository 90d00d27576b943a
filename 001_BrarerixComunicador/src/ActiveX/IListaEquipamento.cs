/*
 * Indexed collection of terminals. AdicionarEquipamento reports the new entry's index through its
 * out parameter, IndiceEquipamento maps a terminal number back to its index, and the indexer
 * returns the concrete Equipamento.
 */
namespace Brarerix.Comunicador.ActiveX
{
    public interface IListaEquipamento
    {
        int QuantidadeEquipamentos { get; }
        
        Equipamento this[int index]
        {
            get;
        }

        /// <summary>
        /// Adiciona um equipamento nas listas do comunicador
        /// </summary>
        int AdicionarEquipamento(string numeroEquipamento, string ip, short porta, out int indice);

        /// <summary>
        /// Remove um equipamento das listas do comunicador,
        /// </summary>
        /// <param name="indice">Índice do elemento a ser removido</param>
        int RemoverEquipamento(int indice);

        int IndiceEquipamento(string numeroEquipamento);

    }
}
