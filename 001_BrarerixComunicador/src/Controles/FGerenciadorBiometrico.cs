using System;
using System.Windows.Forms;
using Brarerix.Comunicador;

namespace Brarerix.Controles
{
    /// <summary>The biometric manager's window, docked in the progress window.</summary>
    class FGerenciadorBiometrico : Form
    {
        private const string PENDENTE = "Gerenciador biométrico: issue 8.";
        private readonly GerenciadorBiometrico gerenciadorBiometrico;

        internal FGerenciadorBiometrico(GerenciadorBiometrico gerenciadorBiometrico)
        {
            this.gerenciadorBiometrico = gerenciadorBiometrico;
        }

        internal void AtualizaStatusEquipamento(StatusEquipamento statusEquipamento) { throw new NotImplementedException(PENDENTE); }
        internal void AtualizaStatusEquipamento(bool habilitado) { throw new NotImplementedException(PENDENTE); }
        internal void ConfiguraFormulario() { throw new NotImplementedException(PENDENTE); }
        internal bool ExportarDigitais() { throw new NotImplementedException(PENDENTE); }
        internal void ExibeFormularioDocked(Control parentControl, StatusEquipamento statusEquipamento, bool exibeControls) { throw new NotImplementedException(PENDENTE); }
    }
}
