/*
 * Talks to a Virdi fingerprint reader through the base class's Enviar. Montar frames a command as
 * a 20-byte header plus data. Comando sends the frame, checks the reply's echoed command, length
 * and both checksums, unpacks it, and turns a nonzero reader error into ERRO. Most public
 * operations are one Comando call, or a short chain of them, with the arguments carried in W and
 * Param1. Backups are built and parsed locally in one binary layout, whose 8-byte user record is
 * the same record CMD_DB_ADD_REC sends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brarerix.Comunicador;
using Brarerix.LogEventos;
using Brarerix.Net.Protocolo;
using GerenciadorDigitais;

namespace RalvoRix.Framework.Biometria
{
    /// <summary>
    /// Virdi reader (PacoteVirdi through proto BIO_VIRDI_CMD_IS). A packet is a 20-byte header:
    /// command, Wparametro, Param1, Param2, ExDatalen (int32 LE each), ErroCode (0 = success),
    /// CheckSum (sum of the first 18 bytes), ExCheckSum (sum of the data); then ExDatalen data bytes.
    /// CMD_AUTO_ONOFF (W 1/0); CMD_DEVICE_PVERSION -> firmware, build, W template size;
    /// CMD_GET_MODULE_ID -> serial; CMD_GET_FPREC_COUNT -> enrolled, available templates, W templates
    /// per user; CMD_SET_USERDATA_LENGTH W = templates per user (the resolution); CMD_DB_GET_ID_LIST ->
    /// users, 8 bytes each (RegistroUsuario); CMD_DB_GET_REC W = id -> its templates; CMD_DB_ADD_REC
    /// W = id, data RegistroUsuario then the templates; CMD_DB_DELETE_ALL; CMD_SET_SYSTEM_INFO and
    /// CMD_GETEX_DATA W = SysParamVirdi, P1 = value; CMD_DOWN_PROGRAM W = chunk, P1 = 1 on the last.
    /// Backup: MAGIC_NUMBER_VIRDI, users, template size (int32 LE), then per user TUserRecordVirdi
    /// (RegistroUsuario: id int32, user flag, security, template count, 0) and its TFPRecordVirdi.
    /// </summary>
    class BiometriaVirdiStrategy : BiometriaStrategyBase, StrategyBiometria
    {
        /// <summary>
        /// Fixed header length; data starts at this offset in both sent and received frames.
        /// </summary>
        internal const int TAMANHO_CABECALHO = 20;
        /// <summary>
        /// Size of the per-user record built by RegistroUsuario and of each entry in the
        /// CMD_DB_GET_ID_LIST reply.
        /// </summary>
        internal const int TAMANHO_REGISTRO_USUARIO = 8;
        internal const string SECAO_INI = "Virdi";

        internal BiometriaVirdiStrategy() : base(BiometriaDefs.BIO_VIRDI_CMD_IS)
        {
        }

        #region Pacotes

        /// <summary>
        /// Bytes as written: 0 command, 1-4 Wparametro, 5-8 Param1, 9-12 Param2, 13-16 data length,
        /// 17 ErroCode, 18 header checksum, 19 data checksum, with ints in BitConverter's machine
        /// byte order; Comando parses replies at the same offsets.
        /// </summary>
        internal static byte[] Montar(PacoteVirdi pacote)
        {
            // Null data is sent as an empty payload, giving a bare 20-byte frame with length 0 and
            // data checksum 0.
            byte[] dados = pacote.Dados ?? new byte[0];
            byte[] bytes = new byte[TAMANHO_CABECALHO + dados.Length];
            bytes[0] = pacote.Comando;
            BitConverter.GetBytes(pacote.Wparametro).CopyTo(bytes, 1);
            BitConverter.GetBytes(pacote.Param1).CopyTo(bytes, 5);
            BitConverter.GetBytes(pacote.Param2).CopyTo(bytes, 9);
            // The length field comes from the actual data, not from pacote.ExDatalen.
            BitConverter.GetBytes(dados.Length).CopyTo(bytes, 13);
            bytes[17] = (byte)pacote.ErroCode;
            // Sum of bytes 0-17, ErroCode included, truncated to one byte: a sum of 0x1A3 stores
            // 0xA3; it has to follow every header write above.
            bytes[18] = (byte)bytes.Take(18).Sum(b => b);
            // The data checksum wraps the same way: data 0x80, 0x90 sums to 0x110 and stores 0x10.
            bytes[19] = (byte)dados.Sum(b => b);
            dados.CopyTo(bytes, TAMANHO_CABECALHO);
            return bytes;
        }

        /// <summary>Sends a command; 0 with the reader's answer when its ErroCode is 0.</summary>
        private int Comando(ComandoVirdi comando, int wparametro, int param1, byte[] dados, out PacoteVirdi resposta)
        {
            // resposta stays null whenever transport or frame validation fails, which lets callers
            // tell "no packet" from "reader error".
            resposta = null;
            PacoteVirdi pacote = new PacoteVirdi();
            pacote.Comando = (byte)comando;
            pacote.Wparametro = wparametro;
            pacote.Param1 = param1;
            pacote.Dados = dados;
            byte[] bytes;
            // Transport is the base class's Enviar; its failure code is passed through unchanged.
            int rc = Enviar(Montar(pacote), out bytes);
            if (rc != RetornoDefs.RETORNO_OK)
                return rc;

            // A reply must be at least a header, echo the command byte sent, and declare exactly
            // as many data bytes as followed; the length test comes first so the reads at offsets
            // 0 and 13 stay in range.
            if (bytes.Length < TAMANHO_CABECALHO || bytes[0] != (byte)comando || BitConverter.ToInt32(bytes, 13) != bytes.Length - TAMANHO_CABECALHO)
                return RetornoDefs.ERRO_GB_PACOTEINVALIDO;
            // Checksums are recomputed exactly as Montar does and compared with bytes 18 and 19.
            if ((byte)bytes.Take(18).Sum(b => b) != bytes[18])
                return RetornoDefs.ERRO_GB_CHECKSUM;
            if ((byte)bytes.Skip(TAMANHO_CABECALHO).Sum(b => b) != bytes[19])
                return RetornoDefs.ERRO_GB_CHECKSUM_EXT;

            resposta = new PacoteVirdi();
            resposta.Comando = bytes[0];
            resposta.Wparametro = BitConverter.ToInt32(bytes, 1);
            resposta.Param1 = BitConverter.ToInt32(bytes, 5);
            resposta.Param2 = BitConverter.ToInt32(bytes, 9);
            resposta.ExDatalen = BitConverter.ToInt32(bytes, 13);
            resposta.ErroCode = bytes[17];
            resposta.CheckSum = bytes[18];
            resposta.ExCheckSum = bytes[19];
            resposta.Dados = bytes.Skip(TAMANHO_CABECALHO).ToArray();
            // The parsed reply is already in resposta before this test, so a caller still receives
            // it when the reader reports an error.
            if (resposta.ErroCode != 0)
            {
                LogEventos.AdicionarErro(string.Format("Leitor Virdi do equipamento {0}: comando 0x{1:X2} respondeu o erro {2}.", NumeroEquipamento, (byte)comando, resposta.ErroCode));
                return RetornoDefs.ERRO;
            }
            return RetornoDefs.RETORNO_OK;
        }

        /// <summary>
        /// For commands whose reply content is not needed; only the status code comes back.
        /// </summary>
        private int Comando(ComandoVirdi comando, int wparametro = 0, int param1 = 0, byte[] dados = null)
        {
            PacoteVirdi resposta;
            return Comando(comando, wparametro, param1, dados, out resposta);
        }

        /// <summary>The RegistroUsuario of a user: id, user flag, security, template count, 0.</summary>
        private static byte[] RegistroUsuario(UsuarioBio usuario)
        {
            // Byte 7 stays at the array default 0; NumOfTemplates is truncated to one byte, so
            // counts above 255 wrap.
            byte[] registro = new byte[TAMANHO_REGISTRO_USUARIO];
            BitConverter.GetBytes(usuario.UserID).CopyTo(registro, 0);
            registro[4] = usuario.AdminLevel;
            registro[5] = usuario.SecurityLevel;
            registro[6] = (byte)usuario.NumOfTemplates;
            return registro;
        }

        protected override int LerTemplates(int idUsuario, out byte[] templates)
        {
            PacoteVirdi registro;
            // W carries the user id; the reply's data is that user's templates concatenated.
            int rc = Comando(ComandoVirdi.CMD_DB_GET_REC, idUsuario, 0, null, out registro);
            // templates is null only when no valid frame came back; on a reader error the reply
            // data is still handed out, so rc decides whether it is usable.
            templates = registro != null ? registro.Dados : null;
            return rc;
        }

        protected override int GravarUsuario(UsuarioBio usuario)
        {
            // Data is the 8-byte user record followed by the raw template bytes, the layout
            // GravarUsuarioDB receives ready-made.
            return Comando(ComandoVirdi.CMD_DB_ADD_REC, usuario.UserID, 0, RegistroUsuario(usuario).Concat(usuario.TemplatesData).ToArray());
        }

        protected override int EnviarParteFirmware(int parte, bool ultima, byte[] dados)
        {
            // W is the chunk number; Param1 is 1 only for the chunk flagged as last.
            return Comando(ComandoVirdi.CMD_DOWN_PROGRAM, parte, ultima ? 1 : 0, dados);
        }

        /// <summary>A SysParamVirdi by name.</summary>
        protected override bool GravarParametro(string nome, int valor, out int rc)
        {
            SysParamVirdi parametro;
            rc = RetornoDefs.ERRO;
            // False, with rc left at ERRO, when the name matches no SysParamVirdi (case ignored; a
            // numeric string also parses, as Enum.TryParse allows); true means the name was
            // handled and rc holds the reader's answer.
            if (!Enum.TryParse(nome, true, out parametro))
                return false;
            // W selects the parameter and Param1 carries its value.
            rc = Comando(ComandoVirdi.CMD_SET_SYSTEM_INFO, (int)parametro, valor);
            return true;
        }

        #endregion

        public override int OnOffBiometricReader(bool enableBiometricReader)
        {
            // W 1 turns the reader on, 0 turns it off.
            return Comando(ComandoVirdi.CMD_AUTO_ONOFF, enableBiometricReader ? 1 : 0);
        }

        public int ReadInfoBiometricReader(UsuariosBio usuariosBio)
        {
            PacoteVirdi versao, modulo, contagem;
            // The three queries run in order and stop at the first failure; the else branches
            // assign null only to satisfy definite assignment of the out variables.
            int rc = Comando(ComandoVirdi.CMD_DEVICE_PVERSION, 0, 0, null, out versao);
            if (rc == 0) rc = Comando(ComandoVirdi.CMD_GET_MODULE_ID, 0, 0, null, out modulo); else modulo = null;
            if (rc == 0) rc = Comando(ComandoVirdi.CMD_GET_FPREC_COUNT, 0, 0, null, out contagem); else contagem = null;
            if (rc != 0)
                return rc;

            // Templates per user, floored at 1 so the division below never divides by zero: W 2
            // with Param2 2000 gives 1000 available fingerprints.
            int porUsuario = Math.Max(1, contagem.Wparametro);
            usuariosBio.Firmware = versao.Param1;
            usuariosBio.BuildNumber = versao.Param2;
            usuariosBio.TamanhoTemplate = versao.Wparametro;
            usuariosBio.Serial = modulo.Param1;
            // Both counts take the same Param1, the number of enrolled templates.
            usuariosBio.QuantidadeTemplatesCadastardas = contagem.Param1;
            usuariosBio.TotalDigitaisCadastradas = contagem.Param1;
            usuariosBio.QuantidadeDigitaisDisponiveis = contagem.Param2 / porUsuario;
            usuariosBio.QuantidadeTemplateUsr = porUsuario;
            usuariosBio.EnrollMode = porUsuario;
            return RetornoDefs.RETORNO_OK;
        }

        public int ListarUsuarios()
        {
            PacoteVirdi lista;
            int rc = Comando(ComandoVirdi.CMD_DB_GET_ID_LIST, 0, 0, null, out lista);
            if (rc != 0)
                return rc;
            // Param1 is the user count, and the data must hold exactly that many 8-byte records: 3
            // users need 24 bytes; any other length is rejected before any callback fires.
            int quantidade = lista.Param1;
            if (lista.Dados.Length != quantidade * TAMANHO_REGISTRO_USUARIO)
                return RetornoDefs.ERRO_GB_PACOTEINVALIDO;

            for (int i = 0; i < quantidade; i++)
            {
                // Record i starts at i*8, with the id in bytes 0-3, admin level in byte 4,
                // security in byte 5 and template count in byte 6.
                int p = i * TAMANHO_REGISTRO_USUARIO;
                DadosUsuarios usuario = new DadosUsuarios();
                usuario.TotalDados = quantidade;
                // Progress is 1-based against the total, and the callback's second argument is
                // true only for the first user.
                usuario.QuantidadeDadosRecebidos = i + 1;
                usuario.IdUsuario = BitConverter.ToInt32(lista.Dados, p);
                usuario.AdministrationLevel = lista.Dados[p + 4];
                usuario.SecurityLevel = lista.Dados[p + 5];
                usuario.NumeroTemplates = lista.Dados[p + 6];
                if (onUsuarioBiometria != null)
                    onUsuarioBiometria(usuario, i == 0);
            }
            return RetornoDefs.RETORNO_OK;
        }

        /// <summary>Writes the Virdi backup: header, then each user's TUserRecordVirdi and TFPRecordVirdi.</summary>
        public override bool GravarArquivoUsuarios(FileStream arquivoDestino, UsuariosBio usuariosBioConBKP)
        {
            try
            {
                // The writer is flushed but not disposed, so the caller's FileStream stays open;
                // CarregarUsuariosArquivo reads the header back at offsets 0, 4 and 8.
                BinaryWriter escritor = new BinaryWriter(arquivoDestino);
                escritor.Write(BiometriaDefs.MAGIC_NUMBER_VIRDI);
                escritor.Write(usuariosBioConBKP.QuantidadeUsuarios);
                escritor.Write(usuariosBioConBKP.TamanhoTemplate);
                for (int i = 0; i < usuariosBioConBKP.QuantidadeUsuarios; i++)
                {
                    UsuarioBio usuario = usuariosBioConBKP[i];
                    TUserRecordVirdi registro = new TUserRecordVirdi();
                    registro.QuantidadeDigitais = usuario.NumOfTemplates;
                    registro.UserFlag = usuario.AdminLevel;
                    // Per user only the 8-byte record is written; its byte 6 tells the loader how
                    // many templates follow.
                    registro.RegistroUsuario = RegistroUsuario(usuario);
                    escritor.Write(registro.RegistroUsuario);
                    for (int t = 0; t < registro.QuantidadeDigitais; t++)
                    {
                        TFPRecordVirdi digital = new TFPRecordVirdi();
                        // Template t is the slice [t*size, (t+1)*size) of the user's concatenated
                        // data: with size 384, t = 1 takes bytes 384-767; Skip/Take yields fewer
                        // bytes when the data runs short.
                        digital.RegistroDigital = usuario.TemplatesData.Skip(t * usuariosBioConBKP.TamanhoTemplate).Take(usuariosBioConBKP.TamanhoTemplate).ToArray();
                        escritor.Write(digital.RegistroDigital);
                    }
                }
                escritor.Flush();
                return true;
            }
            catch (Exception ex)
            {
                // Any error is logged and reported as false; bytes already written stay in the
                // file.
                LogEventos.AdicionarExcecao("Erro ao gravar o arquivo de digitais Virdi.", ex);
                return false;
            }
        }

        /// <summary>Reads a Virdi backup; false for another signature or a truncated file.</summary>
        public bool CarregarUsuariosArquivo(FileStream arquivo, UsuariosBio usuariosBio)
        {
            // The whole file is read at once; a short read, a file under 12 bytes or another
            // signature returns false, and the size test precedes ToInt32 so the header reads stay
            // in range.
            byte[] dados = new byte[arquivo.Length];
            arquivo.Position = 0;
            if (arquivo.Read(dados, 0, dados.Length) != dados.Length || dados.Length < 12 || BitConverter.ToInt32(dados, 0) != BiometriaDefs.MAGIC_NUMBER_VIRDI)
                return false;

            int usuarios = BitConverter.ToInt32(dados, 4);
            int tamanho = BitConverter.ToInt32(dados, 8);
            // The list is cleared before parsing, so a false return after this point leaves it
            // holding the users read so far.
            usuariosBio.Clear();
            usuariosBio.TamanhoTemplate = tamanho;
            int p = 12;
            for (int u = 0; u < usuarios; u++)
            {
                // Each user needs its record plus count*size template bytes inside the file: one
                // user with 2 templates of 384 bytes takes 8 + 768 bytes.
                if (p + TAMANHO_REGISTRO_USUARIO > dados.Length)
                    return false;
                int quantidade = dados[p + 6];
                if (p + TAMANHO_REGISTRO_USUARIO + quantidade * tamanho > dados.Length)
                    return false;
                byte[] templates = dados.Skip(p + TAMANHO_REGISTRO_USUARIO).Take(quantidade * tamanho).ToArray();
                int indice = usuariosBio.AdicionaUsuario(BitConverter.ToInt32(dados, p), quantidade, templates);
                usuariosBio[indice].AdminLevel = dados[p + 4];
                usuariosBio[indice].SecurityLevel = dados[p + 5];
                p += TAMANHO_REGISTRO_USUARIO + templates.Length;
            }
            // True only when the records end exactly at end of file: 12 + 8 + 768 = 788 bytes for
            // that example; trailing bytes give false.
            return p == dados.Length;
        }

        /// <summary>Writes the [Virdi] parameters of Biometria.ini (SysParamVirdi names).</summary>
        public int RestaurarPadrao(IniFile arquivoConfiguracaoBio, int quantidadeTemplatesCadastardas)
        {
            return GravarParametrosIni(arquivoConfiguracaoBio, SECAO_INI);
        }

        public int ApagarTodosTemplates()
        {
            // Clears the reader's whole user database in one command.
            return Comando(ComandoVirdi.CMD_DB_DELETE_ALL);
        }

        public int GravarResolucao(bool baixaResolucao)
        {
            // W is the templates-per-user count from BiometriaSupremaStrategy's constants; true
            // selects the low-resolution count.
            return Comando(ComandoVirdi.CMD_SET_USERDATA_LENGTH, baixaResolucao ? BiometriaSupremaStrategy.TEMPLATES_BAIXA_RESOLUCAO : BiometriaSupremaStrategy.TEMPLATES_ALTA_RESOLUCAO);
        }

        /// <summary>One user of the Virdi backup layout: RegistroUsuario, then its templates.</summary>
        public int GravarUsuarioDB(byte[] registro)
        {
            // The buffer must hold at least the user record; its first 4 bytes become W, the user
            // id, and the whole buffer (record plus templates) is sent as data.
            if (registro == null || registro.Length < TAMANHO_REGISTRO_USUARIO)
                return RetornoDefs.ERRO_ARQUIVOINVALIDO;
            return Comando(ComandoVirdi.CMD_DB_ADD_REC, BitConverter.ToInt32(registro, 0), 0, registro);
        }
    }
}
