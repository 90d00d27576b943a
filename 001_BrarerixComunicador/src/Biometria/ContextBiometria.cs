/*
 * Forwards each biometric operation, one call per method and with arguments and results unchanged,
 * to the StrategyBiometria chosen when the context is built. Because of this, the calling code
 * works the same whatever reader the device has. The strategy is readonly, so one context serves
 * one reader type for its lifetime. ConfiguraClasse hands the strategy its protocol link, answer
 * timeout, device number and log.
 */
using System.IO;
using Brarerix.Comunicador;
using Brarerix.LogEventos;
using Brarerix.Net.Protocolo;
using GerenciadorDigitais;

namespace RalvoRix.Framework.Biometria
{
    /// <summary>Runs the operations of GerenciadorBiometrico on the strategy of the device's reader.</summary>
    class ContextBiometria
    {
        /// <summary>
        /// Set once in the constructor and never replaced; no null check is made on it here.
        /// </summary>
        private readonly StrategyBiometria strategy;

        internal ContextBiometria(StrategyBiometria strategy)
        {
            this.strategy = strategy;
        }

        internal void ConfiguraClasse(ProtocoloPacotes protocolo, int tempoEsperaRespostaBio, string numeroEquipamento, Log logEventos)
        {
            // Gives the strategy what its commands need: the protocol, how long to wait for the
            // reader's answer, and the device number and log its messages use.
            strategy.ConfiguraClasse(protocolo, tempoEsperaRespostaBio, numeroEquipamento, logEventos);
        }

        internal void SetUsuarioBiometriaDelegate(UsuarioBiometriaDelegate onUsuarioBiometria) { strategy.SetUsuarioBiometriaDelegate(onUsuarioBiometria); }
        internal void SetProgressoOperacao(ProgressoBiometriaDelegate progresso) { strategy.SetProgressoOperacao(progresso); }
        internal void SetConfiguraProgresso(ProgressoBiometriaDelegate configuraProgresso) { strategy.SetConfiguraProgresso(configuraProgresso); }
        internal int OnOffBiometricReader(bool enableBiometricReader) { return strategy.OnOffBiometricReader(enableBiometricReader); }
        internal int ReadInfoBiometricReader(UsuariosBio usuariosBio) { return strategy.ReadInfoBiometricReader(usuariosBio); }
        internal int ListarUsuarios() { return strategy.ListarUsuarios(); }
        internal bool CarregarUsuariosArquivo(FileStream arquivo, UsuariosBio usuariosBio) { return strategy.CarregarUsuariosArquivo(arquivo, usuariosBio); }
        internal bool GravarArquivoUsuarios(FileStream arquivoDestino, UsuariosBio usuariosBio) { return strategy.GravarArquivoUsuarios(arquivoDestino, usuariosBio); }
        internal int ApagarTodosTemplates() { return strategy.ApagarTodosTemplates(); }
        internal int GravarResolucao(bool baixaResolucao) { return strategy.GravarResolucao(baixaResolucao); }
        internal int GravarUsuarioDB(byte[] registro) { return strategy.GravarUsuarioDB(registro); }
        internal int RestaurarPadrao(IniFile arquivoConfiguracaoBio, int quantidadeTemplatesCadastradas) { return strategy.RestaurarPadrao(arquivoConfiguracaoBio, quantidadeTemplatesCadastradas); }
        /// <summary>
        /// exportacaoDigitais defaults to false and is passed through to the strategy's backup.
        /// </summary>
        internal int CriarBackup(UsuariosBio usuariosBioBKP, FileStream arquivoBackup, bool exportacaoDigitais = false) { return strategy.CriarBackup(usuariosBioBKP, arquivoBackup, exportacaoDigitais); }
        internal int RestauraBKPDigitais(UsuariosBio usuariosBioRestaurar, string fileName) { return strategy.RestauraBKPDigitais(usuariosBioRestaurar, fileName); }
        internal int AtualizaFirmware(FileStream arquivoFirmware) { return strategy.AtualizaFirmware(arquivoFirmware); }
        internal void Finalizar() { strategy.Finalizar(); }
    }
}
