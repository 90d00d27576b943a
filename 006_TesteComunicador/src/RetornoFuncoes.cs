/*
 * Names the integer return codes. 0 means success, and every other constant is a distinct nonzero
 * failure or condition code; no two constants share a value.
 */
namespace Teste_Comunicador
{
    static class RetornoFuncoes
    {
        public const int RETORNO_OK = 0;
        public const int ERRO_DLL_NAO_INICIALIZADA = 1;
        public const int ERRO = 2;
        public const int TIMEOUT = 3;
        public const int ERRO_INICIALIZADA = 4;
        public const int ERRO_LISTAR_EQUIPAMENTOS = 16;
        public const int ERRO_INICIAR_LOG = 18;
        public const int ERRO_NS_INVALIDO = 19;
        public const int ERRO_IP_INVALIDO = 20;
        public const int ERRO_ADICIONAR_EQUIPAMENTO = 21;
        public const int ERRO_EQUIPAMENTO_EXISTENTE = 22;
        public const int ERRO_REMOVER_EQUIPAMENTO = 23;
        public const int ERRO_EQUIPAMENTO_NAOLOCALIZADO = 24;
        /// <summary>
        /// Declared out of numeric order: 48 sits between 24 and 25, so the codes cannot be assumed
        /// to follow declaration order.
        /// </summary>
        public const int ERRO_EQUIPAMENTO_DUPLICADO = 48;
        public const int ERRO_CONECTAR_EQUIPAMENTO = 25;
        public const int ERRO_EQUIPAMENTO_CONECTADO = 32;
        public const int ERRO_EQUIPAMENTO_COMANDOINVALIDO = 33;
        public const int ERRO_EQUIPAMENTO_OCUPADO = 34;
        public const int ERRO_EQUIPAMENTO_NAOLOGADO = 35;
        public const int ERRO_EQUIPAMENTO_NAOCONECTADO = 36;
        public const int ERRO_EQUIPAMENTO_LAYOUTNAOSUPORTADO = 37;
        public const int ERRO_EQUIPAMENTO_VERSAOINCOMPATIVEL = 38;
        /// <summary>
        /// The codes jump in ranges from here: 64, then 100 to 103, then 128 and 133.
        /// </summary>
        public const int ERRO_DATAHORA_INVALIDA = 64;
        public const int ERRO_USR_ARQUIVODIRINEXISTENTE = 100;
        public const int ERRO_ARQUIVOINVALIDO = 101;
        public const int ERRO_ATUALIZACAO_EQUIPAMENTO = 102;
        public const int SEM_ATUALIZACAO_EQUIPAMENTO = 103;

        public const int ERRO_GB_EMEXECUAO = 128;
        public const int ERRO_GB_SEMLEITOR = 133;

        /// <summary>
        /// Written in hex, 0x90 to 0x93 are 144 to 147. RET_COLETA_NENHUMREGISTRO is therefore 144,
        /// not 0, and never compares equal to RETORNO_OK.
        /// </summary>
        public const int RET_COLETA_NENHUMREGISTRO = 0x90;
        public const int RET_COLETA_PERIODO_INICIO_INVALIDO = 0x91;
        public const int RET_COLETA_PERIODO_FINAL_INVALIDO = 0x92;
        public const int RET_COLETA_ERROARQUIVO = 0x93;
    }
}
