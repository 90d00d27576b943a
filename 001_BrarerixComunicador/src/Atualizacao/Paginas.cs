using System.Collections.Generic;

namespace Brarerix.Comunicador
{
    /// <summary>One page of an update set, as it goes to the device.</summary>
    class Pagina
    {
        internal Pagina(byte[] dadosPagina)
        {
            DadosPagina = dadosPagina;
        }

        internal byte[] DadosPagina { get; private set; }
    }

    /// <summary>
    /// The pages of one update set and the data port command (proto) that writes them; a strategy
    /// fills it from its file.
    /// </summary>
    class Paginas
    {
        private readonly List<Pagina> paginas = new List<Pagina>();

        internal byte ComandoDados { get; private set; }

        internal int QuantidadePaginas
        {
            get { return paginas.Count; }
        }

        internal Pagina this[int indice]
        {
            get { return paginas[indice]; }
        }

        internal void Iniciar(byte comandoDados)
        {
            ComandoDados = comandoDados;
            paginas.Clear();
        }

        internal void Adicionar(byte[] dadosPagina)
        {
            paginas.Add(new Pagina(dadosPagina));
        }
    }
}
