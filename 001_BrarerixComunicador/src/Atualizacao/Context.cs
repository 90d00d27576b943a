/*
 * Binds an update strategy to the device's shared objects at construction, so the strategy can
 * log. It then forwards each AtualizarArquivo call to the strategy and returns the strategy's
 * code.
 */
namespace Brarerix.Comunicador
{
    /// <summary>Runs one update strategy with the device's shared objects.</summary>
    class Context
    {
        private readonly StrategyAtualizacao strategy;

        internal Context(StrategyAtualizacao strategy, ComunicadorObjetos comunicadorObjetos)
        {
            this.strategy = strategy;
            this.strategy.SetcomunicadorObjetos(comunicadorObjetos);
        }

        internal int AtualizarArquivo(string caminhoArquivo, string nomeArquivo, Paginas paginas)
        {
            return strategy.AtualizarArquivo(caminhoArquivo, nomeArquivo, paginas);
        }
    }
}
