using System;
using System.IO;
using Brarerix.Comunicador;
using Brarerix.LogEventos;
using Brarerix.Net.Protocolo;
using GerenciadorDigitais;

namespace RalvoRix.Framework.Biometria
{
    class BiometriaSupremaStrategy : StrategyBiometria
    {
        private const string PENDENTE = "Leitor biométrico Suprema: issue 8.";

        public int OnOffBiometricReader(bool enableBiometricReader) { throw new NotImplementedException(PENDENTE); }
        public int ReadInfoBiometricReader(UsuariosBio usuariosBio) { throw new NotImplementedException(PENDENTE); }
        public int ListarUsuarios() { throw new NotImplementedException(PENDENTE); }
        public bool GravarArquivoUsuarios(FileStream arquivoDestino, UsuariosBio usuariosBioConBKP) { throw new NotImplementedException(PENDENTE); }
        public bool CarregarUsuariosArquivo(FileStream arquivo, UsuariosBio usuariosBio) { throw new NotImplementedException(PENDENTE); }
        public int RestaurarPadrao(IniFile arquivoConfiguracaoBio, int quantidadeTemplatesCadastardas) { throw new NotImplementedException(PENDENTE); }
        public int ApagarTodosTemplates() { throw new NotImplementedException(PENDENTE); }
        public int GravarResolucao(bool baixaResolucao) { throw new NotImplementedException(PENDENTE); }
        public int CriarBackup(UsuariosBio usuariosBioBKP, FileStream arquivoBackup, bool exportacaoDigitais = false) { throw new NotImplementedException(PENDENTE); }
        public int RestauraBKPDigitais(UsuariosBio usuariosBioRestaurar, string fileName) { throw new NotImplementedException(PENDENTE); }
        public void ConfiguraClasse(ProtocoloPacotes protocolo, int tempoEsperaRespostaBio, string numeroEquipamento, Log logEventos) { }
        public void SetUsuarioBiometriaDelegate(UsuarioBiometriaDelegate onUsuarioBiometria) { }
        public void SetProgressoOperacao(ProgressoBiometriaDelegate progressoBiometriaDelegate) { }
        public void SetConfiguraProgresso(ProgressoBiometriaDelegate configuraProgresso) { }
        public void Finalizar() { }
        public int AtualizaFirmware(FileStream arquivoFirmware) { throw new NotImplementedException(PENDENTE); }
        public int PersonalizaLeitorBio(string valorPersonalizado) { throw new NotImplementedException(PENDENTE); }
        public int GravarUsuarioDB(byte[] registro) { throw new NotImplementedException(PENDENTE); }
    }
}
