/*
 * Groups integer codes by prefix: ACESSO_ACAO, ACESSO_BIOMETRIA, ACESSO_PERIFERICO,
 * ACESSO_OPERACAO and ACESSO_STATUS. Each prefix has its own numbering, so equal values under
 * different prefixes are unrelated and a bare int does not say which group it belongs to.
 */
namespace Teste_Comunicador
{
    static class ComandoAcoes
    {
        public const int ACESSO_ACAO_BLOQUEAR = 0;
        public const int ACESSO_ACAO_LIBERARENTRADA = 1;
        public const int ACESSO_ACAO_LIBERARSAIDA = 2;
        public const int ACESSO_ACAO_LIBERARENTRADASAIDA = 3;

        public const int ACESSO_BIOMETRIA_NAOEXIGE = 0;
        public const int ACESSO_BIOMETRIA_EXIGE = 1;

        /// <summary>
        /// Unlike the other groups, this one starts at 1, so 0 is not a defined ACESSO_PERIFERICO
        /// value.
        /// </summary>
        public const int ACESSO_PERIFERICO_LEITOR1 = 1;
        public const int ACESSO_PERIFERICO_TECLADO = 2;
        public const int ACESSO_PERIFERICO_BIOMETRIA = 3;
        public const int ACESSO_PERIFERICO_LEITOR1BIOMETRIA = 4;
        public const int ACESSO_PERIFERICO_TECLADOBIOMETRIA = 5;
        public const int ACESSO_PERIFERICO_LEITOR2_COFRE = 6;
        public const int ACESSO_PERIFERICO_LEITOR2_COFREBIOMETRIA = 7;

        public const int ACESSO_OPERACAO_AUTOMATICO = 0;
        public const int ACESSO_OPERACAO_ENTRADA = 1;
        public const int ACESSO_OPERACAO_SAIDA = 2;

        /// <summary>
        /// The status codes run from 0 to 4 with no gaps.
        /// </summary>
        public const int ACESSO_STATUS_FALHAVALBIOMETRICA = 0;
        public const int ACESSO_STATUS_GIROUENTRADA = 1;
        public const int ACESSO_STATUS_GIROUSAIDA = 2;
        public const int ACESSO_STATUS_NAOGIROU = 3;
        public const int ACESSO_STATUS_DESISTENCIACESSO = 4;
    }
}
