using System;

namespace Brarerix.Comunicador
{
    class Usuarios : StrategyAtualizacao
    {
        private ComunicadorObjetos comunicadorObjetos;

        public void SetcomunicadorObjetos(ComunicadorObjetos comunicadorObjetos)
        {
            this.comunicadorObjetos = comunicadorObjetos;
        }

        public int AtualizarArquivo(string caminhoArquivo, string nomeArquivo, Paginas paginas)
        {
            throw new NotImplementedException("Atualização do equipamento a partir de uma pasta: issue 7.");
        }
    }
}
