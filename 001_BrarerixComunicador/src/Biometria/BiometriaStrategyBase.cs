using System;
using System.IO;
using System.Linq;
using Brarerix.Comunicador;
using Brarerix.LogEventos;
using Brarerix.Net;
using Brarerix.Net.Protocolo;
using GerenciadorDigitais;

namespace RalvoRix.Framework.Biometria
{
    /// <summary>
    /// What both readers' strategies do the same way: the tunnel, the callbacks, and the loops of
    /// backup, restore, firmware and parameter writing around their own packets.
    /// </summary>
    abstract class BiometriaStrategyBase
    {
        private readonly byte protoTunel;
        private ProtocoloDados tunel;
        protected UsuarioBiometriaDelegate onUsuarioBiometria;
        private ProgressoBiometriaDelegate progressoOperacao;

        protected BiometriaStrategyBase(byte protoTunel)
        {
            this.protoTunel = protoTunel;
        }

        protected Log LogEventos { get; private set; }
        protected string NumeroEquipamento { get; private set; }

        public abstract int OnOffBiometricReader(bool enableBiometricReader);
        public abstract bool GravarArquivoUsuarios(FileStream arquivoDestino, UsuariosBio usuariosBioConBKP);

        /// <summary>Reads one user's templates from the reader.</summary>
        protected abstract int LerTemplates(int idUsuario, out byte[] templates);
        /// <summary>Enrols one user, with its levels and templates, in the reader.</summary>
        protected abstract int GravarUsuario(UsuarioBio usuario);
        /// <summary>Sends one firmware chunk.</summary>
        protected abstract int EnviarParteFirmware(int parte, bool ultima, byte[] dados);
        /// <summary>Writes a reader parameter given by name (false when the name is not one of the reader's).</summary>
        protected abstract bool GravarParametro(string nome, int valor, out int rc);

        public void ConfiguraClasse(ProtocoloPacotes protocolo, int tempoEsperaRespostaBio, string numeroEquipamento, Log logEventos)
        {
            tunel = new ProtocoloDados(protocolo, tempoEsperaRespostaBio);
            NumeroEquipamento = numeroEquipamento;
            LogEventos = logEventos;
        }

        /// <summary>
        /// Sends a reader packet through the turnstile and returns 0 with the reader's answer, 34 when
        /// the device is busy, 3 when nothing came back in time, 2 for any other refusal.
        /// </summary>
        protected int Enviar(byte[] pacote, out byte[] respostaLeitor)
        {
            PacoteRetornos? retorno;
            respostaLeitor = tunel.EnviarConsulta(protoTunel, pacote, out retorno);
            if (respostaLeitor != null)
                return RetornoDefs.RETORNO_OK;
            if (retorno == null)
                return RetornoDefs.TIMEOUT;
            return retorno == PacoteRetornos.BSY ? RetornoDefs.ERRO_EQUIPAMENTO_OCUPADO : RetornoDefs.ERRO;
        }

        public void SetUsuarioBiometriaDelegate(UsuarioBiometriaDelegate onUsuarioBiometria) { this.onUsuarioBiometria = onUsuarioBiometria; }
        public void SetProgressoOperacao(ProgressoBiometriaDelegate progressoBiometriaDelegate) { this.progressoOperacao = progressoBiometriaDelegate; }
        public void SetConfiguraProgresso(ProgressoBiometriaDelegate configuraProgresso) { }

        /// <summary>Gives the reader back to the turnstile and leaves the link.</summary>
        public void Finalizar()
        {
            if (tunel == null)
                return;
            OnOffBiometricReader(true);
            tunel.Liberar();
            tunel = null;
        }

        protected void Progresso(int incremento, string texto)
        {
            if (progressoOperacao != null)
                progressoOperacao(incremento, texto);
        }

        /// <summary>Reads every user's templates from the reader and writes the backup file (132 for an empty reader).</summary>
        public int CriarBackup(UsuariosBio usuariosBioBKP, FileStream arquivoBackup, bool exportacaoDigitais = false)
        {
            if (usuariosBioBKP.QuantidadeUsuarios == 0)
                return RetornoDefs.GB_LEITORVAZIO;

            for (int i = 0; i < usuariosBioBKP.QuantidadeUsuarios; i++)
            {
                UsuarioBio usuario = usuariosBioBKP[i];
                byte[] templates;
                int rc = LerTemplates(usuario.UserID, out templates);
                if (rc != 0)
                    return rc;
                usuario.TemplatesData = templates;
                usuario.NumOfTemplates = templates.Length / usuariosBioBKP.TamanhoTemplate;
                Progresso(1, string.Format("Lendo as digitais do usuário {0}...", usuario.UserID));
            }
            return GravarArquivoUsuarios(arquivoBackup, usuariosBioBKP) ? RetornoDefs.RETORNO_OK : RetornoDefs.ERRO;
        }

        public int RestauraBKPDigitais(UsuariosBio usuariosBioRestaurar, string fileName)
        {
            for (int i = 0; i < usuariosBioRestaurar.QuantidadeUsuarios; i++)
            {
                int rc = GravarUsuario(usuariosBioRestaurar[i]);
                if (rc != 0)
                    return rc;
                Progresso(1, string.Format("Restaurando o usuário {0}...", usuariosBioRestaurar[i].UserID));
            }
            return RetornoDefs.RETORNO_OK;
        }

        /// <summary>Sends the firmware in chunks of TAMANHO_PC_DADOS bytes.</summary>
        public int AtualizaFirmware(FileStream arquivoFirmware)
        {
            byte[] firmware = new byte[arquivoFirmware.Length];
            arquivoFirmware.Position = 0;
            arquivoFirmware.Read(firmware, 0, firmware.Length);
            int partes = (firmware.Length + BiometriaDefs.TAMANHO_PC_DADOS - 1) / BiometriaDefs.TAMANHO_PC_DADOS;
            for (int i = 0; i < partes; i++)
            {
                int rc = EnviarParteFirmware(i, i == partes - 1, firmware.Skip(i * BiometriaDefs.TAMANHO_PC_DADOS).Take(BiometriaDefs.TAMANHO_PC_DADOS).ToArray());
                if (rc != 0)
                    return rc;
                Progresso(1, null);
            }
            return RetornoDefs.RETORNO_OK;
        }

        /// <summary>Writes the parameters of the reader's section of Biometria.ini (skipping the listed ones).</summary>
        protected int GravarParametrosIni(IniFile ini, string secao, params string[] ignorar)
        {
            foreach (string chave in ini.Chaves(secao))
            {
                int valor, rc;
                if (!LerNumero(ini.LerValor(secao, chave), out valor))
                    return RetornoDefs.ERRO_ARQUIVOINVALIDO;
                if (ignorar.Contains(chave, StringComparer.OrdinalIgnoreCase))
                    continue;
                if (!GravarParametro(chave, valor, out rc))
                    return RetornoDefs.ERRO_ARQUIVOINVALIDO;
                if (rc != 0)
                    return rc;
            }
            return RetornoDefs.RETORNO_OK;
        }

        /// <summary>"PARAMETRO=valor" with one of the reader's parameter names.</summary>
        public int PersonalizaLeitorBio(string valorPersonalizado)
        {
            string[] partes = (valorPersonalizado ?? "").Split('=');
            int valor, rc;
            if (partes.Length != 2 || !LerNumero(partes[1].Trim(), out valor) || !GravarParametro(partes[0].Trim(), valor, out rc))
                return RetornoDefs.ERRO;
            return rc;
        }

        /// <summary>A decimal or 0x-prefixed hexadecimal number.</summary>
        internal static bool LerNumero(string texto, out int valor)
        {
            valor = 0;
            if (string.IsNullOrEmpty(texto))
                return false;
            if (texto.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return int.TryParse(texto.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out valor);
            return int.TryParse(texto, out valor);
        }
    }
}
