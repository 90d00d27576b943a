/*
 * Talks to the Suprema reader through the turnstile's tunnel. Every operation builds a packet with
 * MontarPacote; Comando sends it through the base class's Enviar and checks the answer's frame,
 * checksum, size and flag. It then returns the answer's param and data. Parameter reads and
 * writes, user listing, template reads, enrolment, firmware chunks and deletion are one Comando
 * each. The base loops call LerTemplates, GravarUsuario, EnviarParteFirmware and GravarParametro
 * once per item. RestaurarPadrao and GravarResolucao follow their writes with SF, which saves
 * them.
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
    /// Suprema reader (SFM packets through proto BIO_SUP_CMD_IS). A packet is 13 bytes: 0x40,
    /// command, param (int32 LE), size (int32 LE), flag, checksum (sum of the first 11 bytes), 0x0A,
    /// followed by size data bytes when the command carries data.
    /// SR/SW read/write a SysParamSuprema (flag = parameter, param = value), SF saves them; LTX lists
    /// the users (8 bytes each: id int32, templates, admin, security, 0); RTX reads a user's
    /// templates; ETX enrols a user (data: templates, admin, security, 0, then the templates); DA
    /// deletes all; CT takes a firmware chunk (param = chunk index, flag 1 on the last one).
    /// ENROLLMODE holds the templates per user: 1 at low resolution, 2 at high.
    /// </summary>
    class BiometriaSupremaStrategy : BiometriaStrategyBase, StrategyBiometria
    {
        internal const int TAMANHO_PACOTE = 13;
        internal const byte INICIO = 0x40;
        internal const byte FIM = 0x0A;
        internal const int TEMPLATES_BAIXA_RESOLUCAO = 1;
        internal const int TEMPLATES_ALTA_RESOLUCAO = 2;
        internal const string SECAO_INI = "Suprema";

        /// <summary>
        /// The base class sends every packet through the tunnel proto passed here.
        /// </summary>
        internal BiometriaSupremaStrategy() : base(BiometriaDefs.BIO_SUP_CMD_IS)
        {
        }

        #region Pacotes

        internal static byte[] MontarPacote(ComandoSuprema comando, int param, int size, byte flag, byte[] dados = null)
        {
            // The packet is the 13-byte header plus any data. The size field written below matches
            // the data length when the call comes from Comando.
            byte[] pacote = new byte[TAMANHO_PACOTE + (dados != null ? dados.Length : 0)];
            pacote[0] = INICIO;
            pacote[1] = (byte)comando;
            // BitConverter writes in host byte order, which is little-endian on x86 and x64.
            BitConverter.GetBytes(param).CopyTo(pacote, 2);
            BitConverter.GetBytes(size).CopyTo(pacote, 6);
            pacote[10] = flag;
            // The checksum keeps only the low byte of the sum: bytes summing to 0x1A3 give 0xA3.
            pacote[11] = (byte)pacote.Take(11).Sum(b => b);
            pacote[12] = FIM;
            if (dados != null)
                dados.CopyTo(pacote, TAMANHO_PACOTE);
            return pacote;
        }

        /// <summary>Sends a command; 0 with the answer's param and data when the reader answers SUCCESS.</summary>
        private int Comando(ComandoSuprema comando, int param, byte flag, byte[] dados, out int paramResposta, out byte[] dadosResposta)
        {
            // Set first, so every early return leaves defined outputs.
            paramResposta = 0;
            dadosResposta = null;
            byte[] resposta;
            int rc = Enviar(MontarPacote(comando, param, dados != null ? dados.Length : 0, flag, dados), out resposta);
            if (rc != RetornoDefs.RETORNO_OK)
                return rc;

            // Frame check: a full header, the start and end markers, and the same command echoed
            // back.
            if (resposta.Length < TAMANHO_PACOTE || resposta[0] != INICIO || resposta[12] != FIM || resposta[1] != (byte)comando)
                return RetornoDefs.ERRO_GB_PACOTEINVALIDO;
            if ((byte)resposta.Take(11).Sum(b => b) != resposta[11])
                return RetornoDefs.ERRO_GB_CHECKSUM;
            int size = BitConverter.ToInt32(resposta, 6);
            // The answer must be exactly the header plus its declared size; longer or truncated
            // answers are rejected.
            if (resposta.Length != TAMANHO_PACOTE + size)
                return RetornoDefs.ERRO_GB_PACOTEINVALIDO;

            // Param and data are filled before the flag check, so a refused command still returns
            // what the reader sent.
            paramResposta = BitConverter.ToInt32(resposta, 2);
            dadosResposta = resposta.Skip(TAMANHO_PACOTE).ToArray();
            // Any flag other than SUCCESS is logged with the command and the flag, and reported as
            // a plain error.
            if (resposta[10] != (byte)FlagSuprema.SUCCESS)
            {
                LogEventos.AdicionarErro(string.Format("Leitor Suprema do equipamento {0}: comando 0x{1:X2} respondeu {2}.", NumeroEquipamento, (byte)comando, (FlagSuprema)resposta[10]));
                return RetornoDefs.ERRO;
            }
            return RetornoDefs.RETORNO_OK;
        }

        private int Comando(ComandoSuprema comando, int param, byte flag)
        {
            int p;
            byte[] d;
            return Comando(comando, param, flag, null, out p, out d);
        }

        private int LerParametro(SysParamSuprema parametro, out int valor)
        {
            byte[] d;
            // SR carries the parameter in the flag, and the value comes back in the answer's
            // param.
            return Comando(ComandoSuprema.SR, 0, (byte)parametro, null, out valor, out d);
        }

        private int GravarParametro(SysParamSuprema parametro, int valor)
        {
            // SW carries the value in param and the parameter in flag. It is not saved until SF
            // runs.
            return Comando(ComandoSuprema.SW, valor, (byte)parametro);
        }

        /// <summary>Enrols a user: template count, admin, security, 0, then the templates.</summary>
        protected override int GravarUsuario(UsuarioBio usuario)
        {
            return GravarUsuario(usuario.UserID, usuario.NumOfTemplates, usuario.AdminLevel, usuario.SecurityLevel, usuario.TemplatesData);
        }

        private int GravarUsuario(int id, int quantidadeTemplates, byte admin, byte seguranca, byte[] templates)
        {
            // A four-byte data header comes first: count, admin, security, and byte 3 left 0. The
            // templates follow.
            byte[] dados = new byte[4 + templates.Length];
            // The template count is truncated to one byte.
            dados[0] = (byte)quantidadeTemplates;
            dados[1] = admin;
            dados[2] = seguranca;
            templates.CopyTo(dados, 4);
            int p;
            byte[] d;
            return Comando(ComandoSuprema.ETX, id, (byte)FlagSuprema.ADD_NEW, dados, out p, out d);
        }

        protected override int LerTemplates(int idUsuario, out byte[] templates)
        {
            int id;
            // RTX answers with the templates as data; the answer's param is discarded.
            return Comando(ComandoSuprema.RTX, idUsuario, 0, null, out id, out templates);
        }

        protected override int EnviarParteFirmware(int parte, bool ultima, byte[] dados)
        {
            int p;
            byte[] d;
            // The chunk index goes in param, and the flag is 1 only for the last chunk.
            return Comando(ComandoSuprema.CT, parte, (byte)(ultima ? 1 : 0), dados, out p, out d);
        }

        /// <summary>A SysParamSuprema by name (SF saves the written ones to flash).</summary>
        protected override bool GravarParametro(string nome, int valor, out int rc)
        {
            SysParamSuprema parametro;
            rc = RetornoDefs.ERRO;
            // The parse is case-insensitive. Enum.TryParse also accepts a numeric string, so "5"
            // parses too. An unknown name returns false with rc left as ERRO.
            if (!Enum.TryParse(nome, true, out parametro))
                return false;
            rc = GravarParametro(parametro, valor);
            return true;
        }

        #endregion

        /// <summary>Free scan on (the reader identifies on its own) or off (maintenance).</summary>
        public override int OnOffBiometricReader(bool enableBiometricReader)
        {
            // Only FREESCAN is written; no SF follows here.
            return GravarParametro(SysParamSuprema.FREESCAN, (int)(enableBiometricReader ? SysParamSuprema.CFREESCANON : SysParamSuprema.CFREESCANOFF));
        }

        public int ReadInfoBiometricReader(UsuariosBio usuariosBio)
        {
            int firmware, serial, build, enrollMode, tamanho, cadastrados, disponiveis, tipo, atraso;
            // Each read runs only if all earlier reads succeeded. The zeros only satisfy definite
            // assignment, and usuariosBio is left untouched on any failure.
            int rc = LerParametro(SysParamSuprema.FIRMWARE, out firmware);
            if (rc == 0) rc = LerParametro(SysParamSuprema.SERIAL, out serial); else serial = 0;
            if (rc == 0) rc = LerParametro(SysParamSuprema.BUILDNUMBER, out build); else build = 0;
            if (rc == 0) rc = LerParametro(SysParamSuprema.ENROLLMODE, out enrollMode); else enrollMode = 0;
            if (rc == 0) rc = LerParametro(SysParamSuprema.TEMPLATESIZE, out tamanho); else tamanho = 0;
            if (rc == 0) rc = LerParametro(SysParamSuprema.ENROLLEDFINGER, out cadastrados); else cadastrados = 0;
            if (rc == 0) rc = LerParametro(SysParamSuprema.AVAILABLEFINGER, out disponiveis); else disponiveis = 0;
            if (rc == 0) rc = LerParametro(SysParamSuprema.TEMPLATETYPE, out tipo); else tipo = 0;
            if (rc == 0) rc = LerParametro(SysParamSuprema.RESPONSEDELAY, out atraso); else atraso = 0;
            if (rc != 0)
                return rc;

            usuariosBio.Firmware = firmware;
            usuariosBio.Serial = serial;
            usuariosBio.BuildNumber = build;
            usuariosBio.EnrollMode = enrollMode;
            // The templates-per-user count is taken from ENROLLMODE (1 or 2).
            usuariosBio.QuantidadeTemplateUsr = enrollMode;
            usuariosBio.TamanhoTemplate = tamanho;
            usuariosBio.QuantidadeTemplatesCadastardas = cadastrados;
            // Both counts come from ENROLLEDFINGER.
            usuariosBio.TotalDigitaisCadastradas = cadastrados;
            usuariosBio.QuantidadeDigitaisDisponiveis = disponiveis;
            usuariosBio.TipoTemplate = tipo;
            usuariosBio.ResponseDelay = atraso;
            return RetornoDefs.RETORNO_OK;
        }

        /// <summary>Lists the users, handing each to the user callback as it is read.</summary>
        public int ListarUsuarios()
        {
            int quantidade;
            byte[] dados;
            // LTX answers with the user count in param and 8 bytes per user as data.
            int rc = Comando(ComandoSuprema.LTX, 0, 0, null, out quantidade, out dados);
            if (rc != 0)
                return rc;
            // Example: 3 users must come with exactly 24 bytes.
            if (dados.Length != quantidade * 8)
                return RetornoDefs.ERRO_GB_PACOTEINVALIDO;

            for (int i = 0; i < quantidade; i++)
            {
                DadosUsuarios usuario = new DadosUsuarios();
                usuario.TotalDados = quantidade;
                usuario.QuantidadeDadosRecebidos = i + 1;
                // Each record holds the id at offset 0, templates at 4, admin at 5 and security at
                // 6; byte 7 is ignored.
                usuario.IdUsuario = BitConverter.ToInt32(dados, i * 8);
                usuario.NumeroTemplates = dados[i * 8 + 4];
                usuario.AdministrationLevel = dados[i * 8 + 5];
                usuario.SecurityLevel = dados[i * 8 + 6];
                if (onUsuarioBiometria != null)
                    onUsuarioBiometria(usuario, i == 0);
            }
            return RetornoDefs.RETORNO_OK;
        }

        public override bool GravarArquivoUsuarios(FileStream arquivoDestino, UsuariosBio usuariosBioConBKP)
        {
            return new GerenciadorDigitaisUtil().GravarArquivoUsuarios(arquivoDestino, usuariosBioConBKP);
        }

        /// <summary>Reads a backup written by GravarArquivoUsuarios; false for another signature or a bad checksum.</summary>
        public bool CarregarUsuariosArquivo(FileStream arquivo, UsuariosBio usuariosBio)
        {
            byte[] dados = new byte[arquivo.Length];
            arquivo.Position = 0;
            // A single Read must fill the whole buffer. A short read, fewer than 20 bytes or
            // another signature returns false.
            if (arquivo.Read(dados, 0, dados.Length) != dados.Length || dados.Length < 20 || BitConverter.ToInt32(dados, 0) != BiometriaDefs.MAGIC_NUMBER)
                return false;

            // Header: user count at offset 4, template size at offset 12.
            int usuarios = BitConverter.ToInt32(dados, 4);
            int tamanho = BitConverter.ToInt32(dados, 12);
            // The list is cleared before parsing, so a false return can leave the users already
            // added.
            usuariosBio.Clear();
            usuariosBio.TamanhoTemplate = tamanho;
            int p = 20;
            for (int u = 0; u < usuarios; u++)
            {
                // Each record has a 16-byte header. Its template count at offset 8, times the
                // template size, gives the data length.
                if (p + 16 > dados.Length)
                    return false;
                int quantidade = dados[p + 8];
                // Example: 2 templates of 384 bytes mean 768 data bytes, and the next record
                // starts 784 bytes later.
                if (p + 16 + quantidade * tamanho > dados.Length)
                    return false;
                byte[] templates = new byte[quantidade * tamanho];
                Array.Copy(dados, p + 16, templates, 0, templates.Length);
                // The checksum at offset 12 is the plain int sum of the template bytes, not
                // truncated to a byte.
                if (templates.Sum(b => b) != BitConverter.ToInt32(dados, p + 12))
                    return false;
                int indice = usuariosBio.AdicionaUsuario(BitConverter.ToInt32(dados, p), quantidade, templates);
                // Admin level is at offset 4, security level at offset 6.
                usuariosBio[indice].AdminLevel = dados[p + 4];
                usuariosBio[indice].SecurityLevel = dados[p + 6];
                p += 16 + templates.Length;
            }
            return true;
        }

        /// <summary>Writes the [Suprema] parameters of Biometria.ini and saves them (ENROLLMODE and TEMPLATESIZE only on an empty reader).</summary>
        public int RestaurarPadrao(IniFile arquivoConfiguracaoBio, int quantidadeTemplatesCadastardas)
        {
            // With templates already enrolled, ENROLLMODE and TEMPLATESIZE are skipped. Their
            // values are still parsed, so a bad number for them still fails.
            int rc = quantidadeTemplatesCadastardas > 0
                ? GravarParametrosIni(arquivoConfiguracaoBio, SECAO_INI, SysParamSuprema.ENROLLMODE.ToString(), SysParamSuprema.TEMPLATESIZE.ToString())
                : GravarParametrosIni(arquivoConfiguracaoBio, SECAO_INI);
            // SF runs only after every write has succeeded.
            return rc != 0 ? rc : Comando(ComandoSuprema.SF, 0, 0);
        }

        public int ApagarTodosTemplates()
        {
            // DA deletes all users in one command.
            return Comando(ComandoSuprema.DA, 0, 0);
        }

        public int GravarResolucao(bool baixaResolucao)
        {
            // Low resolution means 1 template per user, high resolution 2. SF saves the setting
            // only if the write succeeded.
            int rc = GravarParametro(SysParamSuprema.ENROLLMODE, baixaResolucao ? TEMPLATES_BAIXA_RESOLUCAO : TEMPLATES_ALTA_RESOLUCAO);
            return rc != 0 ? rc : Comando(ComandoSuprema.SF, 0, 0);
        }

        /// <summary>One user record of the backup layout (16-byte header, then the templates).</summary>
        public int GravarUsuarioDB(byte[] registro)
        {
            // Same record layout that CarregarUsuariosArquivo reads: id at 0, admin at 4, security
            // at 6, count at 8, checksum at 12, templates from 16.
            if (registro == null || registro.Length < 16)
                return RetornoDefs.ERRO_ARQUIVOINVALIDO;
            byte[] templates = registro.Skip(16).ToArray();
            // The checksum covers every byte after the 16-byte header.
            if (templates.Sum(b => b) != BitConverter.ToInt32(registro, 12))
                return RetornoDefs.ERRO_GB_CHECKSUM;
            // Argument order is id, count, admin, security.
            return GravarUsuario(BitConverter.ToInt32(registro, 0), registro[8], registro[4], registro[6], templates);
        }
    }
}
