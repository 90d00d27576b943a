/*
 * Builds in code a borderless form showing the reader's information and users, as last loaded by
 * GerenciadorBiometrico, with one button per function. A click runs EscolherEExecutar, which asks
 * for what the function needs, such as a file or a yes/no choice. ExecutarFuncao then calls the
 * matching GerenciadorBiometrico operation and reloads the biometric data. It reports the outcome
 * in the status line and, for some functions, in a message box. ExibeFormularioDocked embeds the
 * form as a child filling a parent, and the function buttons are enabled only while the device is
 * connected.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Brarerix.Comunicador;
using GerenciadorDigitais;

namespace Brarerix.Controles
{
    /// <summary>
    /// The biometric manager, docked in the progress window: the reader's information, its users,
    /// and a button per TipoFuncao that runs GerenciadorBiometrico's operation (asking for the file
    /// the operation needs).
    /// </summary>
    class FGerenciadorBiometrico : Form
    {
        private readonly GerenciadorBiometrico gerenciadorBiometrico;
        private Label lblInformacoes;
        private ListView lvwUsuarios;
        private FlowLayoutPanel pnlFuncoes;
        private Label lblStatus;

        internal FGerenciadorBiometrico(GerenciadorBiometrico gerenciadorBiometrico)
        {
            this.gerenciadorBiometrico = gerenciadorBiometrico;
            InitializeComponent();
        }

        /// <summary>
        /// Absolute layout: the list sits below the 80-pixel information label, the buttons in a
        /// 150-pixel column to its right, and the status line underneath.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblInformacoes = new Label();
            this.lvwUsuarios = new ListView();
            this.pnlFuncoes = new FlowLayoutPanel();
            this.lblStatus = new Label();
            this.SuspendLayout();
            this.lblInformacoes.Location = new Point(0, 0);
            this.lblInformacoes.Size = new Size(300, 80);
            this.lvwUsuarios.Location = new Point(0, 84);
            this.lvwUsuarios.Size = new Size(300, 150);
            this.lvwUsuarios.View = View.Details;
            this.lvwUsuarios.FullRowSelect = true;
            this.lvwUsuarios.Columns.Add("Usuário", 90);
            this.lvwUsuarios.Columns.Add("Digitais", 60);
            this.lvwUsuarios.Columns.Add("Admin", 60);
            this.lvwUsuarios.Columns.Add("Segurança", 70);
            this.pnlFuncoes.Location = new Point(306, 0);
            this.pnlFuncoes.Size = new Size(150, 234);
            this.pnlFuncoes.FlowDirection = FlowDirection.TopDown;
            AdicionarFuncao("Backup", TipoFuncao.BACKUP);
            AdicionarFuncao("Restaurar backup", TipoFuncao.RESTORE);
            AdicionarFuncao("Restaurar padrão", TipoFuncao.RESTPADRAO);
            AdicionarFuncao("Apagar digitais", TipoFuncao.APAGARDIGITAIS);
            AdicionarFuncao("Alterar resolução", TipoFuncao.ALTERARRESOLUCAO);
            AdicionarFuncao("Converter backup", TipoFuncao.CONVERTERRESOLUCAO);
            AdicionarFuncao("Atualizar firmware", TipoFuncao.ATUALIZAFW);
            AdicionarFuncao("Exportar digitais", TipoFuncao.ExportarDigitais);
            this.lblStatus.Location = new Point(0, 238);
            this.lblStatus.Size = new Size(456, 16);
            this.ClientSize = new Size(460, 256);
            this.Controls.Add(this.lblInformacoes);
            this.Controls.Add(this.lvwUsuarios);
            this.Controls.Add(this.pnlFuncoes);
            this.Controls.Add(this.lblStatus);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Text = "Gerenciador Biométrico";
            this.ResumeLayout(false);
        }

        private void AdicionarFuncao(string texto, TipoFuncao funcao)
        {
            Button botao = new Button();
            botao.Text = texto;
            botao.Size = new Size(140, 23);
            botao.Tag = funcao;
            // The lambda captures this call's funcao, so each button runs its own function; Tag
            // holds the same value.
            botao.Click += (s, e) => EscolherEExecutar(funcao);
            pnlFuncoes.Controls.Add(botao);
        }

        /// <summary>Shows the window inside parentControl; without controls only the information and users.</summary>
        internal void ExibeFormularioDocked(Control parentControl, StatusEquipamento statusEquipamento, bool exibeControls)
        {
            // A Form can join another control's Controls only when it is not top-level; WinForms
            // throws otherwise.
            this.TopLevel = false;
            this.Dock = DockStyle.Fill;
            this.pnlFuncoes.Visible = exibeControls;
            // Whatever the parent showed before is removed, so the form replaces it.
            parentControl.Controls.Clear();
            parentControl.Controls.Add(this);
            parentControl.Visible = true;
            this.Show();
            // The buttons start enabled only when the device is connected.
            AtualizaStatusEquipamento(statusEquipamento);
        }

        /// <summary>Shows the reader's information and its user list.</summary>
        internal void ConfiguraFormulario()
        {
            // Shows what GerenciadorBiometrico last loaded; nothing is queried from the reader
            // here.
            UsuariosBio usuarios = gerenciadorBiometrico.UsuariosBio;
            // Resolution reads "alta" when the reader stores more than one template per user,
            // otherwise "baixa".
            lblInformacoes.Text = string.Format(
                "Leitor: {0}\r\nFirmware: {1}   Build: {2}   Série: {3}\r\nDigitais cadastradas: {4}   Disponíveis: {5}\r\nResolução: {6} ({7} digital(is) por usuário, template de {8} bytes)",
                gerenciadorBiometrico.ComunicadorObjetos.TipoLeitorBio, usuarios.Firmware, usuarios.BuildNumber, usuarios.Serial,
                usuarios.QuantidadeTemplatesCadastardas, usuarios.QuantidadeDigitaisDisponiveis,
                usuarios.QuantidadeTemplateUsr > 1 ? "alta" : "baixa", usuarios.QuantidadeTemplateUsr, usuarios.TamanhoTemplate);
            // Painting is suspended while the list is rebuilt from scratch.
            lvwUsuarios.BeginUpdate();
            lvwUsuarios.Items.Clear();
            for (int i = 0; i < usuarios.QuantidadeUsuarios; i++)
            {
                ListViewItem item = new ListViewItem(usuarios[i].UserID.ToString());
                item.SubItems.Add(usuarios[i].NumOfTemplates.ToString());
                item.SubItems.Add(usuarios[i].AdminLevel.ToString());
                item.SubItems.Add(usuarios[i].SecurityLevel.ToString());
                lvwUsuarios.Items.Add(item);
            }
            lvwUsuarios.EndUpdate();
        }

        internal void AtualizaStatusEquipamento(StatusEquipamento statusEquipamento)
        {
            lblStatus.Text = statusEquipamento == StatusEquipamento.Conectado ? "Equipamento conectado." : "Equipamento desconectado.";
            AtualizaStatusEquipamento(statusEquipamento == StatusEquipamento.Conectado);
        }

        /// <summary>Enables the functions, or disables them while an operation runs.</summary>
        internal void AtualizaStatusEquipamento(bool habilitado)
        {
            pnlFuncoes.Enabled = habilitado;
            // DoEvents lets the enabled state repaint at once, because the operations that follow
            // run on the UI thread.
            Application.DoEvents();
        }

        /// <summary>Writes DigitaisExportadas.bin beside the component and empties the reader.</summary>
        internal bool ExportarDigitais()
        {
            // && short-circuits, so the reader is emptied only after the export succeeded.
            return gerenciadorBiometrico.ExportarDigitaisCatraca(false) && gerenciadorBiometrico.ApagarTodos();
        }

        /// <summary>Asks for what the function needs (a file, a resolution), then runs it.</summary>
        private void EscolherEExecutar(TipoFuncao funcao)
        {
            string arquivo = null;
            bool opcao = false;
            switch (funcao)
            {
                case TipoFuncao.BACKUP:
                    // Cancelling any dialog returns without running the function.
                    using (SaveFileDialog dialogo = new SaveFileDialog { Filter = "Backup de digitais|*.bkp|Todos|*.*" })
                        if (dialogo.ShowDialog(this) != DialogResult.OK) return; else arquivo = dialogo.FileName;
                    break;
                case TipoFuncao.RESTORE:
                case TipoFuncao.CONVERTERRESOLUCAO:
                case TipoFuncao.ATUALIZAFW:
                    using (OpenFileDialog dialogo = new OpenFileDialog { Filter = "Todos|*.*" })
                        if (dialogo.ShowDialog(this) != DialogResult.OK) return; else arquivo = dialogo.FileName;
                    if (funcao == TipoFuncao.CONVERTERRESOLUCAO)
                        opcao = !arquivo.EndsWith("br");
                    break;
                case TipoFuncao.ALTERARRESOLUCAO:
                    DialogResult resposta = MessageBox.Show(this, "Gravar a resolução baixa? (Não: alta)", this.Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                    if (resposta == DialogResult.Cancel) return;
                    // Yes selects low resolution, No selects high.
                    opcao = resposta == DialogResult.Yes;
                    break;
                case TipoFuncao.APAGARDIGITAIS:
                    if (MessageBox.Show(this, "Apagar todas as digitais do leitor?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
                    break;
            }
            // RESTPADRAO and ExportarDigitais have no case above and run without asking.
            ExecutarFuncao(funcao, arquivo, opcao);
        }

        /// <summary>
        /// Runs one function: arquivo is the backup, backup to restore or convert, or firmware;
        /// opcao is low resolution for ALTERARRESOLUCAO and CONVERTERRESOLUCAO.
        /// </summary>
        internal bool ExecutarFuncao(TipoFuncao funcao, string arquivo, bool opcao)
        {
            bool sucesso, cancelado = false;
            string mensagem = null;
            switch (funcao)
            {
                case TipoFuncao.BACKUP:
                    // FileMode.Create overwrites an existing file; the stream is closed before any
                    // message box appears.
                    using (FileStream backup = new FileStream(arquivo, FileMode.Create, FileAccess.Write))
                        sucesso = gerenciadorBiometrico.CriarBackup(backup);
                    mensagem = GerenciadorBiometricoDefs.MSG_BKP_OK;
                    break;
                case TipoFuncao.RESTORE:
                    sucesso = gerenciadorBiometrico.RestauraBKPDigitais(arquivo, out cancelado);
                    // A cancelled restore shows no message box.
                    mensagem = cancelado ? null : GerenciadorBiometricoDefs.MSG_RESTORE_OK;
                    break;
                case TipoFuncao.RESTPADRAO:
                    sucesso = gerenciadorBiometrico.RestaurarPadrao();
                    mensagem = GerenciadorBiometricoDefs.MSG_RESTOREPADRAO_OK;
                    break;
                case TipoFuncao.APAGARDIGITAIS:
                    // Erasing, resolution, conversion and firmware set no success message, so only
                    // the status line reports them.
                    sucesso = gerenciadorBiometrico.ApagarTodos();
                    break;
                case TipoFuncao.ALTERARRESOLUCAO:
                    sucesso = gerenciadorBiometrico.GravarResolucao(opcao);
                    break;
                case TipoFuncao.CONVERTERRESOLUCAO:
                    using (FileStream origem = new FileStream(arquivo, FileMode.Open, FileAccess.Read))
                        sucesso = gerenciadorBiometrico.ConverterAquivoBKP(origem, opcao ? TTipoConversao.tcBaixaResolucao : TTipoConversao.tcAltaResolucao);
                    break;
                case TipoFuncao.ATUALIZAFW:
                    sucesso = gerenciadorBiometrico.AtualizaFirmwareLeitor(arquivo);
                    break;
                default:
                    // Every value not listed above, ExportarDigitais included, exports and then
                    // empties the reader.
                    sucesso = ExportarDigitais();
                    break;
            }

            // Shows the reader as the operation left it; a failed or cancelled function keeps its
            // last message in the progress window's information line.
            FProgressoAtualizacao progresso = this.ParentForm as FProgressoAtualizacao;
            string ultimaMensagem = progresso != null ? progresso.InfoAtualizacao : null;
            // The reload runs after every function, failed ones too, so the form shows the
            // reader's current state.
            gerenciadorBiometrico.CarregarDadosBiometria(true);
            if (progresso != null && (!sucesso || cancelado))
                progresso.SetInfoAtualizacao(ultimaMensagem);
            // For example "BACKUP: concluído"; cancelled takes precedence over success or failure.
            lblStatus.Text = string.Format("{0}: {1}", funcao, cancelado ? "cancelado" : sucesso ? "concluído" : "falhou");
            if (sucesso && mensagem != null)
                MessageBox.Show(this, mensagem, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            return sucesso;
        }
    }
}
