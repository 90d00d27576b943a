/*
 * Declares the shared vocabulary of the component: delegates for page writes, packet handling and
 * host events; strategy interfaces for file updates and biometric readers; small structs for
 * users, collection filters and access records; and the numeric codes for terminals and readers.
 * RetornoDefs holds the int results, with RETORNO_OK as 0 and every other value a distinct code.
 * The reader enums hold protocol bytes with explicit values. The plain enums number their members
 * implicitly from 0, so inserting a member shifts every later value.
 */
using System;
using Brarerix.Util;
using Brarerix.Net;
using Brarerix.Net.Protocolo;
using Brarerix.LogEventos;
using GerenciadorDigitais;

namespace Brarerix.Comunicador
{
    /// <summary>
    /// Packet handler that receives the raw bytes, the StatusPacote verdict for them, and the index
    /// of the terminal they came from.
    /// </summary>
    delegate void TratarPacoteDelegate(byte[] dados, StatusPacote status, int indiceEquipamento);
    /// <summary>
    /// Strategy for one update file; AtualizacaoEquipamento calls AtualizarArquivo through a
    /// Context and then reads the filled Paginas. A return of SEM_ATUALIZACAO_EQUIPAMENTO makes
    /// that caller skip the file, and any other non-OK code aborts the update.
    /// </summary>
    interface StrategyAtualizacao   
    {
        int AtualizarArquivo(string caminhoArquivo, string nomeArquivo, Paginas paginas);
        void SetcomunicadorObjetos(ComunicadorObjetos comunicadorObjetos);
    }

    /// <summary>
    /// Sends a collection command and returns the reply bytes through the out array, alongside an
    /// int result.
    /// </summary>
    delegate int EnviarComandoColetaDelegate(byte[] dadosEnviados, out byte[] dadosRecebidos);

    delegate int GravarPaginaDelegate(byte[] dadosPagina, int numeroInicialPagina, string arquivo);

    /// <summary>
    /// Signature of AtualizacaoEquipamento.OnGravaAtualizacao; that caller passes inicioEnvio as
    /// true only for the first page of each file.
    /// </summary>
    delegate int GravarAtualizacao(byte[] dadosPagina, byte comando, string arquivo, bool inicioEnvio);

    delegate int LerPaginaEquipamentoDelegate(int numeroPagina, out byte[] dadosLidos);

    delegate void AlteraStatusEquipamentoDelegate(StatusEquipamento statusEquipamento);

    /// <summary>
    /// Operations a biometric reader backend provides, so callers can work the same way with each
    /// reader kind in LeitorBio. ConfiguraClasse supplies the protocol, reply timeout, terminal
    /// number and log, and the Set methods register the user-data and progress callbacks.
    /// </summary>
    interface StrategyBiometria
    {
        int OnOffBiometricReader(bool enableBiometricReader);
        int ReadInfoBiometricReader(UsuariosBio usuariosBio);
        int ListarUsuarios();
        bool GravarArquivoUsuarios(System.IO.FileStream arquivoDestino, UsuariosBio usuariosBioConBKP);
        bool CarregarUsuariosArquivo(System.IO.FileStream arquivo, UsuariosBio usuariosBio);
        int RestaurarPadrao(IniFile arquivoConfiguracaoBio, int quantidadeTemplatesCadastardas);
        int ApagarTodosTemplates();
        int GravarResolucao(bool baixaResolucao);
        /// <summary>
        /// exportacaoDigitais is optional; C# compiles its default of false into each call site.
        /// </summary>
        int CriarBackup(UsuariosBio usuariosBioBKP, System.IO.FileStream arquivoBackup, bool exportacaoDigitais = false);
        int RestauraBKPDigitais(UsuariosBio usuariosBioRestaurar, string fileName);
        void ConfiguraClasse(ProtocoloPacotes protocolo, int tempoEsperaRespostaBio, string numeroEquipamento, Log logEventos);
        void SetUsuarioBiometriaDelegate(UsuarioBiometriaDelegate onUsuarioBiometria);
        void SetProgressoOperacao(ProgressoBiometriaDelegate progressoBiometriaDelegate);
        void SetConfiguraProgresso(ProgressoBiometriaDelegate configuraProgresso);
        void Finalizar();
        int AtualizaFirmware(System.IO.FileStream arquivoFirmware);
        int PersonalizaLeitorBio(string valorPersonalizado);
        int GravarUsuarioDB(byte[] registro);
    }

    /// <summary>
    /// Implicit values 0, 1 and 2, so the value of Nenhum depends on member order.
    /// </summary>
    internal enum LeitorBio
    {
        Suprema = 0,
        Virdi,
        Nenhum
    }

    delegate void RecebeuEventoDelegate(string msg);

    /// <summary>
    /// The byte array is a reference, so copying the struct shares the same array, and a default
    /// instance holds null.
    /// </summary>
    public struct TFPRecordVirdi
    {

        public byte[] RegistroDigital;
    }

    /// <summary>
    /// Copies of this struct share RegistroUsuario in the same way; QuantidadeDigitais and UserFlag
    /// are stored beside the raw bytes.
    /// </summary>
    public struct TUserRecordVirdi
    {

        public int QuantidadeDigitais;
        public byte UserFlag;
        public byte[] RegistroUsuario;
    }

    /// <summary>
    /// Passed by value to UsuarioBiometriaDelegate, so a handler that changes its copy does not
    /// change the sender's struct.
    /// </summary>
    struct DadosUsuarios //dados do usuario
    {
        internal int TotalDados;
        internal int QuantidadeDadosRecebidos;
        internal int IdUsuario;
        internal int NumeroTemplates;
        internal byte SecurityLevel;
        internal byte AuthenticationMode;
        internal byte AdministrationLevel;
    }

    /// <summary>
    /// In a default instance Habilitado is false, and Inicio and Fim are DateTime.MinValue.
    /// </summary>
    struct FiltroColeta
    {
        internal bool Habilitado;
        internal DateTime Inicio;
        internal DateTime Fim;
    }

    enum TipoColeta
    {
        Total = 0,
        Parcial
    }

    /// <summary>
    /// The Int16 fields limit TipoRegistro, FonteRegistro and Giro to -32768..32767.
    /// </summary>
    struct RegistroAcesso
    {
        internal DateTime DataHora;
        internal String Cracha;
        internal Int16 TipoRegistro;
        internal Int16 FonteRegistro;
        internal String Sentido;
        internal Int16 Giro;
    }


    delegate void UsuarioBiometriaDelegate(DadosUsuarios dadosUsuarios, bool inicioEnvio);
    delegate void ProgressoBiometriaDelegate(int increases, string textoProgresso);
    delegate bool ValidaParametro(string valorParametro);

    /// <summary>
    /// Implicit values 0 to 7 in declaration order, so ExportarDigitais is 7.
    /// </summary>
    enum TipoFuncao
    {
        RESTORE = 0,
        BACKUP,
        RESTPADRAO,
        APAGARDIGITAIS,
        ALTERARRESOLUCAO,
        CONVERTERRESOLUCAO,
        ATUALIZAFW,
        ExportarDigitais

    }

    enum TipoComando
    {
        Acesso = 0,
        Requisicao,
        Login

    }

    enum TipoDados
    {
        BCD = 0,
        ASCII
    }

    /// <summary>
    /// Implicit values from Bcd 0 through Evento 6.
    /// </summary>
    enum TipoParametro
    {
        Bcd = 0,
        Hexa,
        Decimal,
        Texto,
        DataDiaMes,
        Data,
        Evento
    }

    /// <summary>
    /// By position, ACK is 5 and NAK is 6.
    /// </summary>
    enum TipoEsperaResposta
    {
        Ocupado = 0,
        Timeout,
        Denied,
        Desconectado,
        Erro,
        ACK,
        NAK
    }

    struct RetornoRecebimentoPacote
    {
        internal int respostaConfirmacaoEnviaPacote;
        internal PacoteRetornos pacoteRetornos;
    }

    /// <summary>
    /// Expected command byte and reply bytes for a pending request; dadosRecebidos is null in a
    /// default instance.
    /// </summary>
    struct RetornoComandoRequisicao
    {
        internal int aguardandoRespostaComando;
        internal byte comandoEsperado;
        internal byte[] dadosRecebidos;
    }

    enum StatusProtocolo
    {
        Processando = 0,
        Desocupado
    }

    /// <summary>
    /// Setting codes grouped under the comment that names each setting. Most groups start at 0, but
    /// DIGITOVERIFICADOR and PERIFERICO start at 1, so 0 is not a member of those groups.
    /// </summary>
    static class ValorConfiguracaoMemoria
    {
        //CONFIGURACAO EQUIPAMENTO
        public const int LAYOUT_PADRAOEQUIPAMENTO = 1;

        //BOOLEANO
        public const int VALOR_SIM = 1;
        public const int VALOR_NAO = 0;

        //EXIGEBIOMETRIA
        public const int EXIGEBIO_LISTA = 1;
        public const int EXIGEBIO_REMOTO = 2;

        //SENTIDOENTRADA
        public const int SENTIDOENTRADA_HORARIO = 0;
        public const int SENTIDOENTRADA_ANTIHORARIO = 1;

        //LIBERARUSUARIOCADASTRADOS
        public const int LIBERARUSR_CADASTRADOS = 1;
        public const int LIBERARUSR_NAOCADASTRADOS = 0;

        //GRAVARREGISTRO
        public const int GRAVARREGISTRO_TODOS = 0;
        public const int GRAVARREGISTRO_BLOQUEADOS = 1;
        public const int GRAVARREGISTRO_LIBERADOS = 2;
        public const int GRAVARREGISTRO_NAOGRAVAR = 3;

        //MANTERBRACOLIBERADO
        public const int MANTERBRACOLIBERADO_DESATIVADO = 0;
        public const int MANTERBRACOLIBERADO_ENTRADA = 1;
        public const int MANTERBRACOLIBERADO_SAIDA = 2;
        public const int MANTERBRACOLIBERADO_AMBOS = 3;

        //MEMORIACHEIA
        public const int MEMORIACHEIA_NAOREGISTRAR = 0;
        public const int MEMORIACHEIA_BLOQUEAR = 1;
        public const int MEMORIACHEIA_SOBRESCREVER = 2;

        //APOSTIMEOUT
        public const int APOSTIMEOUT_LIBERAR = 0;
        public const int APOSTIMEOUT_BLOQUEAR = 1;

        //TIPOLEITOR
        public const int TIPOLEITOR_INFRAVERMELHO = 0;
        public const int TIPOLEITOR_PROXIMIDADE = 1;

        //TIPOCODIGOCRACHA
        public const int TIPOCODIGOCRACHA_25 = 0;
        public const int TIPOCODIGOCRACHA_39 = 1;
        public const int TIPOCODIGOCRACHA_25C = 2;
        public const int TIPOCODIGOCRACHA_ABA = 3;
        public const int TIPOCODIGOCRACHA_WI = 4;

        //DIGITOVERIFICADOR
        public const int DIGITOVERIFICADOR_MODULO10 = 1;
        public const int DIGITOVERIFICADOR_MODULO101 = 2;
        public const int DIGITOVERIFICADOR_MODULO11 = 3;
        public const int DIGITOVERIFICADOR_MODULO111 = 4;

        //PERIFERICO
        public const int PERIFERICO_ENTRADASAIDA = 1;
        public const int PERIFERICO_ENTRADA = 2;
        public const int PERIFERICO_SAIDA = 3;
        public const int PERIFERICO_SAIDAENTRADA = 4;
        public const int PERIFERICO_AUTOMATICO = 5;
        public const int PERIFERICO_PERGUNTA = 6;

    }

    /// <summary>
    /// These public delegates match, parameter for parameter, the OnExcecao, OnDesconecta,
    /// OnSolicitarAcesso and OnStatusAcesso events of IComunicadorEvents.
    /// </summary>
    public delegate void ExcecaoDelegate(string classeExcecao, string msgExcecao);

    public delegate void DesconectaDelegate(string numeroEquipamento, int indiceEquipamento);

    public delegate void SolicitarAcessoDelegate(string numeroEquipamento, int indiceEquipamento,
                                                 string numeroCracha, int periferico, int operacao,
                                                 string dataHora, string crachaMestre, byte[] template);

    public delegate void StatusAcessoDelegate(string numeroEquipamento, 
                                              int indiceEquipamento, int status);

    /// <summary>
    /// Because the class itself is internal, its public and internal members behave the same
    /// outside the assembly. Values are neither contiguous nor in numeric order (48 sits among the
    /// 20s, 153 among the 30s), so a new code must be checked against every existing value.
    /// </summary>
    static class RetornoDefs
    {
        /// <summary>
        /// Zero is the only success value; AtualizacaoEquipamento also treats
        /// SEM_ATUALIZACAO_EQUIPAMENTO (103) as a skip rather than a failure.
        /// </summary>
        public const int RETORNO_OK = 0;
        public const int ERRO_DLL_NAO_INICIALIZADA = 1;
        public const int ERRO = 2;
        public const int TIMEOUT = 3;

        public const int ERRO_JA_INICIALIZADA = 4;

        public const int ERRO_LISTAR_EQUIPAMENTOS = 16;

        public const int ERRO_INICIAR_LOG = 18;
        public const int ERRO_NE_INVALIDO = 19;
        public const int ERRO_IP_INVALIDO = 20;

        public const int ERRO_ADICIONAR_EQUIPAMENTO = 21;
        public const int ERRO_EQUIPAMENTO_EXISTENTE = 22;
        public const int ERRO_REMOVER_EQUIPAMENTO = 23;
        public const int ERRO_EQUIPAMENTO_NAOLOCALIZADO = 24;

        public const int ERRO_EQUIPAMENTO_DUPLICADO = 48;

        public const int ERRO_CONECTAR_EQUIPAMENTO = 25;
        public const int ERRO_EQUIPAMENTO_CONECTADO = 32;
        public const int ERRO_EQUIPAMENTO_SENHAINVALIDA = 39;
        public const int ERRO_EQUIPAMENTO_COMANDOINVALIDO = 33;
        public const int ERRO_EQUIPAMENTO_OCUPADO = 34;
        internal const int ERRO_FUNCAO_OCUPADA = 153;


        public const int ERRO_EQUIPAMENTO_NAOLOGADO = 35;
        public const int ERRO_EQUIPAMENTO_NAOCONECTADO = 36;
        public const int ERRO_EQUIPAMENTO_LAYOUTNAOSUPORTADO = 37;
        public const int ERRO_EQUIPAMENTO_VERSAOINCOMPATIVEL = 38;

        public const int ERRO_DATAHORA_INVALIDA = 64;

        public const int ERRO_USR_ARQUIVODIRINEXISTENTE = 100;
        public const int ERRO_ARQUIVOINVALIDO = 101;
        /// <summary>
        /// AtualizacaoEquipamento returns this whenever a page write fails, whatever code the write
        /// callback gave.
        /// </summary>
        public const int ERRO_ATUALIZACAO_EQUIPAMENTO = 102;

        public const int SEM_ATUALIZACAO_EQUIPAMENTO = 103;
        public const int ERRO_LER_ARQUIVO = 104;

        public const int FIM_DE_ARQUIVO = 105;


        
        public const int ERRO_GB_EMEXECUAO = 128;
        internal const int ERRO_GB_CHECKSUM = 129;
        internal const int ERRO_GB_CHECKSUM_EXT = 130;
        internal const int ERRO_GB_PACOTEINVALIDO = 131;
        internal const int GB_LEITORVAZIO = 132;
        public const int ERRO_GB_SEMLEITOR = 133;
        public const int ERRO_GB_EXPORTARDIGITAIS = 134;

        public const int RET_COLETA_NENHUMREGISTRO = 144;
        public const int RET_COLETA_PERIODO_INICIO_INVALIDO = 145;
        public const int RET_COLETA_PERIODO_FINAL_INVALIDO = 146;
        public const int RET_COLETA_ERROARQUIVO = 147;
        internal const int RET_SEM_DADOS_RECEBER = 148;
    }

    /// <summary>
    /// User-facing messages shown after a restore, a reset to defaults, or a backup succeeds.
    /// </summary>
    static class GerenciadorBiometricoDefs
    {
        internal const string MSG_RESTORE_OK = "Digitais restauradas no equipamento com sucesso.";
        internal const string MSG_RESTOREPADRAO_OK = "As configurações padrão do leitor biométrico foram restauradas / gravadas.";
        internal const string MSG_BKP_OK = "Arquivo com backup de digitais criado com sucesso!";
    }

    /// <summary>
    /// By position, tcBaixaResolucao is 0 and tcAltaResolucao is 1.
    /// </summary>
    enum TTipoConversao
    {
        tcBaixaResolucao,
        tcAltaResolucao
    }

   /// <summary>
   /// All members are const, so their values are copied into each use when the assembly is
   /// compiled.
   /// </summary>
   static class BiometriaDefs
   {
       internal const int MAGIC_NUMBER = 523190095;
       internal const int MAGIC_NUMBER_VIRDI = 793730927;
       internal const byte BIO_SUP_CMD_IS = 0x11;
       internal const byte BIO_VIRDI_CMD_IS = 0x56;
       internal const int CMD_QTDE_TENTATIVAS_ENVIOBIO = 15;
       internal const int TAMANHO_PC_DADOS = 400;

       internal const string NOME_ARQUIVO_EXPORTACAO = "DigitaisExportadas.bin";
   }

   /// <summary>
   /// Parameter codes with explicit byte-sized values, declared out of numeric order (FREESCAN 0x84
   /// follows TEMPLATETYPE 0x96), so member order does not affect any value.
   /// </summary>
   enum SysParamSuprema
   {
       TIMEOUT = 0x62,
       TEMPLATESIZE = 0x64,
       ENROLLMODE = 0x65,
       SECURITYLEVEL = 0x66,
       ENCRYPTIONMODE = 0x67,
       IMAGEFORMAT = 0x6C,
       MODULEID = 0x6D,
       BAUDRATE = 0x71,
       SENDSCANSUCCESS = 0x75,
       ASCII = 0x76,
       ROTATEIMAGE = 0x77,
       ROTATION = 0x78,
       SENSITIVITY = 0x80,
       IMAGEQUALITY = 0x81,
       AUTORESPONSE = 0x82,
       NETWORKMODE = 0x83,
       PROVISIONALENROLL = 0x85,
       PASSWHENEMPTY = 0x86,
       RESPONSEDELAY = 0x87,
       MATCHINGTIMEOUT = 0x88,
       BUILDNUMBER = 0x89,
       ENROLLDISPLACEMENT = 0x8A,
       LIGHTINGCONDITION = 0x90,
       FREESCANDELAY = 0x91,
       FASTMODE = 0x93,
       WATCHDOG = 0x94,
       TEMPLATETYPE = 0x96,
       FREESCAN = 0x84,
       FIRMWARE = 0x6E,
       SERIAL = 0x6F,
       ENROLLEDFINGER = 0x73,
       AVAILABLEFINGER = 0x74,

       CFREESCANON = 0x31,
       CFREESCANOFF = 0x30
   }

   /// <summary>
   /// Explicit values; declaration order differs from numeric order.
   /// </summary>
   enum SysParamVirdi
   {
       SI_USING_MASTER_AUTHENTICATION = 0x00,
       SI_SECURITY_LEVEL = 0x02,
       SI_USING_RELAY = 0x03,
       SI_SECURITY_LEVEL_IDENTIFY = 0x08,
       SI_LFD_LEVE = 0x1A,
       SI_ROTATE_CAPTURE = 0x1B,
       SI_REGISTER_QUALITY = 0x0B,
       SI_VERIFY_QUALITY = 0x0C,
       SI_ROTATE_MATCHING = 0x1C,
       SI_FAST_MODE = 0x22,
       SI_LFD_WHITE_MODE = 0x23
   }

   /// <summary>
   /// Command bytes with explicit values.
   /// </summary>
   enum ComandoSuprema
    {
        ETX = 0x87,
        RTX = 0x89,
        SR = 0x03,
        SW = 0x01,
        SF = 0x02,
        LTX = 0x86,
        CT = 0x19,
        DA = 0x17,
        DT = 0x16,
        CA = 0x60
    } 

    /// <summary>
    /// Status bytes returned by the reader. All values are distinct, so a received byte matches at
    /// most one member, and an unlisted byte still casts to the enum without an exception.
    /// </summary>
    enum FlagSuprema
    {
        SUCCESS = 0x61,
        SCAN_SUCCESS = 0x62,
        SCAN_FAIL = 0x63,
        NOT_FOUND = 0x69,
        NOT_MATCH = 0x6A,
        TRY_AGAIN = 0x6B,
        TIME_OUT = 0x6C,
        MEM_FULL = 0x6D,
        EXIST_ID = 0x6E,
        UNSUPPORTED = 0x75,
        INVALID_ID = 0x76,
        ADD_NEW = 0x71,
        AUTO_ID = 0x79,
        CHECK_ID = 0x70,
        CHECK_FINGER = 0x84,
        CHECK_FINGER_AUTO_ID = 0x85,
        ADD_DURESS = 0x92,
        TIMEOUT_MATCH= 0x7A,
        BUSY =  0x80,
        DATA_ERROR = 0x82,
        DATA_OK = 0x83,
        EXIST_FINGER = 0x86,
        REJECTED_ID = 0x90,
        DURESS_FINGER = 0x91,
        ENTRANCE_LIMIT = 0x94,
        CANCELED = 0x81
    }

    /// <summary>
    /// Explicit command bytes, grouped rather than sorted; every value is distinct.
    /// </summary>
    enum ComandoVirdi
    {
        CMD_AUTO_ONOFF = 0x1A,
        CMD_OPTICLED_ONOFF = 0x14,

        CMD_DB_DELETE_ALL = 0x76,
        CMD_DEVICE_PVERSION = 0x38,
        CMD_GET_MODULE_ID = 0x3F,
        CMD_GET_FPREC_COUNT = 0x4F,
        CMD_SET_SYSTEM_INFO = 0x20,
        CMD_SET_CAPTURE_TIMEOUT = 0x28,
        CMD_SET_CHECK_SIMILAR_FP_REGISTER = 0x29,
        CMD_SELECT_ACK_CHANNEL = 0x89,

        CMD_DB_GET_ID_LIST = 0x7D,
        CMD_DB_GET_REC = 0x73,
        CMD_DB_ADD_REC = 0x7F,
        CMD_DB_GET_ID_LIST_SUBID = 0x9E,
        CMD_GET_REC_COUNT = 0x46,
        CMD_DB_DELETE_REC = 0x72,
        CMD_GETEX_DATA = 0x82,
        CMD_SETEX_DATA = 0x80,
        CMD_EX_ACK = 0x06,
        CMD_DOWN_PROGRAM = 0xF1,
        CMD_SET_USERDATA_LENGTH = 0x90,
        CMD_SET_USERDATA = 0x92,
        CMD_CANCELA_COMANDO = 0x5D
    }

    /// <summary>
    /// Verdict passed with each packet to TratarPacoteDelegate; OK is 0.
    /// </summary>
    enum StatusPacote
    {
        OK = 0,
        CrcInvalido,
        SerialInvalido,
        ComandoInvalido
    }

    /// <summary>
    /// Row status in the update window. ConfiguraFormularioAtualizacao starts each row at
    /// SemStatus, and AtualizacaoEquipamento later sets Ok, Erro or Informacao; Pausa is not set
    /// there.
    /// </summary>
    enum StatusAtualizacao
    {
        Ok = 0,
        Erro,
        Pausa,
        Informacao,
        SemStatus
    }

    /// <summary>
    /// Public because IEquipamento.Status exposes it; Conectado is 0.
    /// </summary>
    public enum StatusEquipamento
    {
        Conectado = 0,
        Desconectado
    }

    /// <summary>
    /// A 32-bit user id, a fingerprint count that fits in a byte (0..255), and a 16-bit template
    /// size.
    /// </summary>
    struct ATRecord
    {
        public int idUsuario;
        public byte qtdDigitais;
        public Int16 tamDigital;
    }
}
