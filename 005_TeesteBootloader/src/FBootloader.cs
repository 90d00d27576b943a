/*
 * A Windows Forms window for updating a device's firmware: the operator picks a device IP from a
 * discovered list, connects to its bootloader, chooses a .hex file and writes it. Clicking connect
 * builds a new channel and Bootloader, subscribes the status and progress handlers, and then runs
 * ConectarEquipamento, which makes up to three attempts and reads the device properties.
 * PrepararFormulario moves the controls through four states: disconnected, connected, file
 * selected and writing. A write goes back to connected on failure and to disconnected on success.
 * Bootloader.GravarFirmware runs on the UI thread, so its events repaint the form through
 * Application.DoEvents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Brarerix.LogEventos;
using Brarerix.Net;
using TeesteBootloader.Properties;

namespace TeesteBootloader
{
    /// <summary>
    /// <para>Formulário de acesso ao Bootloader do PIC</para>
    /// </summary>
    public class FBootloader : Form
    {
        // ReSharper disable InconsistentNaming
        /// <summary>
        /// Formulário desconectado da PIC
        /// </summary>
        private const byte STS_FORM_DESCONECTADO = 0;

        /// <summary>
        /// Conectado ao bootloader do PIC
        /// </summary>
        private const byte STS_FORM_CONECTADO = 1;

        /// <summary>
        /// Arquivo de firmware atualização foi selecionado
        /// </summary>
        private const byte STS_FORM_ARQUIVO_SEL = 2;

        /// <summary>
        /// Gravando firmware no PIC
        /// </summary>
        private const byte STS_FORM_GRAVANDO = 3;

        // ReSharper restore InconsistentNaming

        /// <summary>
        /// Componentes do formulário
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// OpenFileDialog do arquivo de firmware
        /// </summary>
        private OpenFileDialog ofdFirmware;

        /// <summary>
        /// Replaced on every connect click. It is passed only to the Bootloader created alongside
        /// it.
        /// </summary>
        private CanalComunicacao canalComm;
        /// <summary>
        /// Stays null until the first connect click. PrepararFormulario(STS_FORM_CONECTADO) and the
        /// write handler read it, so both need a connect click first.
        /// </summary>
        private Bootloader bootLoader;
        private Button btnConectar;
        private Button btnSelArquivo;
        private StatusStrip statusStrip1;
        private GroupBox groupBox1;
        private Label label1;
        private GroupBox groupBox2;
        private TextBox edtArquivo;
        private ImageList imgStatus;
        private Button btnGravarFirmware;
        private ToolStripStatusLabel lblVersao;
        private ToolStripStatusLabel lblMicro;
        private ToolStripStatusLabel lblStatus;
        private ToolStripProgressBar pbGravacao;
        private Log log;
        private Button btnListarEquipamentos;

        /// <summary>
        /// Construtor: FBootloader: Inicializa uma nova instância da classe <see cref="FBootloader" />.
        /// </summary>
        public FBootloader()
        {
            // This must run first, because PrepararFormulario and ListarEquipamentos use controls
            // that are created here.
            this.InitializeComponent();
            this.log = new Log();
            // The log file goes in the application's startup folder. The other two arguments are
            // passed as they stand.
            this.log.ConfigurarLog(Application.StartupPath + "\\LogBootloader.txt", 5, false);
            // Clears the design-time placeholder texts (such as "V1.2" and the sample device
            // name), hides the progress bar, and disables the file and write buttons.
            this.PrepararFormulario(STS_FORM_DESCONECTADO);
            this.ListarEquipamentos();
        }

        /// <summary>
        /// Libera os recursos utilizados pelo formulário
        /// </summary>
        /// <param name="disposing">true para liberar os recursos gerenciados</param>
        protected override void Dispose(bool disposing)
        {
            // Of the objects shown, components holds only the ImageList. The child controls are
            // released through the form's Controls collection in base.Dispose.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Cria e configura os controles do formulário
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FBootloader));
            this.btnConectar = new Button();
            this.ofdFirmware = new OpenFileDialog();
            this.statusStrip1 = new StatusStrip();
            this.lblVersao = new ToolStripStatusLabel();
            this.lblMicro = new ToolStripStatusLabel();
            this.lblStatus = new ToolStripStatusLabel();
            this.pbGravacao = new ToolStripProgressBar();
            this.groupBox1 = new GroupBox();
            this.cmbIP = new ComboBox();
            this.label1 = new Label();
            this.groupBox2 = new GroupBox();
            this.edtArquivo = new TextBox();
            this.imgStatus = new ImageList(this.components);
            this.btnGravarFirmware = new Button();
            this.btnSelArquivo = new Button();
            this.btnListarEquipamentos = new Button();
            this.statusStrip1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnConectar
            // 
            this.btnConectar.Location = new Point(292, 23);
            this.btnConectar.Name = "btnConectar";
            this.btnConectar.Size = new Size(87, 23);
            this.btnConectar.TabIndex = 1;
            this.btnConectar.Text = "Conectar";
            this.btnConectar.UseVisualStyleBackColor = true;
            this.btnConectar.Click += new EventHandler(this.btnConectar_Click);
            // 
            // ofdFirmware
            // 
            this.ofdFirmware.Filter = "Firmware|*.hex";
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new ToolStripItem[] { this.lblVersao, this.lblMicro, this.lblStatus, this.pbGravacao });
            this.statusStrip1.Location = new Point(0, 205);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(409, 22);
            this.statusStrip1.TabIndex = 13;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // lblVersao
            // 
            this.lblVersao.AutoSize = false;
            this.lblVersao.Name = "lblVersao";
            this.lblVersao.Size = new Size(30, 17);
            this.lblVersao.Text = "V1.2";
            this.lblVersao.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblMicro
            // 
            this.lblMicro.AutoSize = false;
            this.lblMicro.Name = "lblMicro";
            this.lblMicro.Size = new Size(125, 17);
            this.lblMicro.Text = "P24FJ256GB108";
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = false;
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new Size(115, 17);
            this.lblStatus.Text = "Gravando firmware...";
            this.lblStatus.TextAlign = ContentAlignment.MiddleRight;
            // 
            // pbGravacao
            // 
            this.pbGravacao.AutoSize = false;
            this.pbGravacao.Name = "pbGravacao";
            this.pbGravacao.Size = new Size(120, 16);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnListarEquipamentos);
            this.groupBox1.Controls.Add(this.cmbIP);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.btnConectar);
            this.groupBox1.Location = new Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(385, 61);
            this.groupBox1.TabIndex = 14;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Selecione o equipamento";
            // 
            // cmbIP
            // 
            this.cmbIP.FormattingEnabled = true;
            this.cmbIP.Location = new Point(32, 25);
            this.cmbIP.Name = "cmbIP";
            this.cmbIP.Size = new Size(121, 21);
            this.cmbIP.TabIndex = 15;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(6, 28);
            this.label1.Name = "label1";
            this.label1.Size = new Size(20, 13);
            this.label1.TabIndex = 14;
            this.label1.Text = "IP:";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.edtArquivo);
            this.groupBox2.Controls.Add(this.btnSelArquivo);
            this.groupBox2.Location = new Point(12, 79);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new Size(385, 50);
            this.groupBox2.TabIndex = 15;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Selecione o arquivo";
            // 
            // edtArquivo
            // 
            this.edtArquivo.Location = new Point(9, 19);
            this.edtArquivo.Name = "edtArquivo";
            this.edtArquivo.Size = new Size(334, 20);
            this.edtArquivo.TabIndex = 10;
            this.edtArquivo.KeyPress += new KeyPressEventHandler(this.edtArquivo_KeyPress);
            // 
            // imgStatus
            // 
            this.imgStatus.ImageStream = (ImageListStreamer)resources.GetObject("imgStatus.ImageStream");
            this.imgStatus.TransparentColor = Color.Magenta;
            this.imgStatus.Images.SetKeyName(0, "Ok.bmp");
            this.imgStatus.Images.SetKeyName(1, "Error.bmp");
            this.imgStatus.Images.SetKeyName(2, "Atencao.bmp");
            // 
            // btnGravarFirmware
            // 
            this.btnGravarFirmware.Enabled = false;
            this.btnGravarFirmware.Image = (Image)resources.GetObject("btnGravarFirmware.Image");
            this.btnGravarFirmware.ImageAlign = ContentAlignment.TopCenter;
            this.btnGravarFirmware.Location = new Point(138, 135);
            this.btnGravarFirmware.Name = "btnGravarFirmware";
            this.btnGravarFirmware.Size = new Size(122, 57);
            this.btnGravarFirmware.TabIndex = 17;
            this.btnGravarFirmware.Text = "Gravar firmware";
            this.btnGravarFirmware.TextAlign = ContentAlignment.BottomCenter;
            this.btnGravarFirmware.UseVisualStyleBackColor = true;
            this.btnGravarFirmware.Click += new EventHandler(this.btnGravarFirmware_Click);
            // 
            // btnSelArquivo
            // 
            this.btnSelArquivo.Image = Resources.folder;
            this.btnSelArquivo.Location = new Point(349, 17);
            this.btnSelArquivo.Name = "btnSelArquivo";
            this.btnSelArquivo.Size = new Size(30, 23);
            this.btnSelArquivo.TabIndex = 10;
            this.btnSelArquivo.UseVisualStyleBackColor = true;
            this.btnSelArquivo.Click += new EventHandler(this.BtnSelArquivo_Click);
            // 
            // btnListarEquipamentos
            // 
            this.btnListarEquipamentos.Image = Resources.view1;
            this.btnListarEquipamentos.Location = new Point(159, 23);
            this.btnListarEquipamentos.Name = "btnListarEquipamentos";
            this.btnListarEquipamentos.Size = new Size(26, 23);
            this.btnListarEquipamentos.TabIndex = 16;
            this.btnListarEquipamentos.UseVisualStyleBackColor = true;
            this.btnListarEquipamentos.Click += new EventHandler(this.btnListarEquipamentos_Click);
            // 
            // FBootloader
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(409, 227);
            this.Controls.Add(this.btnGravarFirmware);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.statusStrip1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FBootloader";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Atualização de Firmware- Brarerix";
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// PrepararFormulario: Prepara (configura) o formulario de acordo com o status do processo de atualização no equipamento
        /// </summary>
        /// <param name="statusFormulario">Status do processo de atualização do equipamento</param>
        private void PrepararFormulario(byte statusFormulario)
        {
            // Each case sets only the controls it names, and the rest keep what an earlier state
            // left. For example, after a failed write the IP box, file box and connect button stay
            // disabled from STS_FORM_GRAVANDO, and only the file button comes back.
            switch (statusFormulario)
            {
                // This is the only state that re-enables the IP box, the connect button and the
                // file text box. It also empties every status label.
                case STS_FORM_DESCONECTADO:
                    this.btnConectar.Text = "Conectar";
                    this.edtArquivo.Text = String.Empty;
                    this.lblVersao.Text = string.Empty;
                    this.lblMicro.Text = string.Empty;
                    this.lblStatus.Text = string.Empty;
                    this.pbGravacao.Value = 0;
                    this.pbGravacao.Visible = false;
                    this.edtArquivo.Enabled = true;
                    this.cmbIP.Enabled = true;
                    this.btnConectar.Enabled = true;
                    this.btnSelArquivo.Enabled = false;
                    this.btnGravarFirmware.Enabled = false;
                    break;
                case STS_FORM_CONECTADO:
                    // Needs a non-null bootLoader whose ObterPropriedades has succeeded. For
                    // example, VersaoH 1 and VersaoL 2 give "V1.2".
                    this.lblVersao.Text = string.Format("V{0}.{1}", this.bootLoader.Propriedades.VersaoH, this.bootLoader.Propriedades.VersaoL);
                    this.lblMicro.Text = this.bootLoader.Propriedades.DeviceID;
                    // After a failed write the file box still holds the earlier path, so "Aguarde"
                    // is shown rather than the prompt.
                    this.lblStatus.Text = string.IsNullOrEmpty(this.edtArquivo.Text) ? "Selecione o arquivo" : "Aguarde";
                    this.btnConectar.Enabled = false;
                    this.btnSelArquivo.Enabled = true;
                    break;
                case STS_FORM_ARQUIVO_SEL:
                    this.lblStatus.Text = "Aguarde";
                    // This is the only case that enables the write button, so a file must be
                    // chosen through the dialog before writing.
                    this.btnGravarFirmware.Enabled = true;
                    break;
                // Every input is disabled so that clicks processed by the DoEvents calls in the
                // status and progress handlers find no enabled button to start another action.
                case STS_FORM_GRAVANDO:
                    this.pbGravacao.Visible = true;
                    this.edtArquivo.Enabled = false;
                    this.btnConectar.Enabled = false;
                    this.btnSelArquivo.Enabled = false;
                    this.btnGravarFirmware.Enabled = false;
                    this.cmbIP.Enabled = false;
                    break;
            }
        }

        /// <summary>
        /// Altera a mensagem de status do processo de atualização no equipamento
        /// </summary>
        /// <param name="msgStatus">mensagem de status</param>
        private void AlterarMsgStatus(string msgStatus)
        {
            this.lblStatus.Text = msgStatus;
            // GravarFirmware blocks the UI thread, so without this the label would not repaint
            // until the whole write returns.
            Application.DoEvents();
        }

        /// <summary>
        /// Altera o progresso do processo de gravação do firmware no equipamento
        /// </summary>
        /// <param name="progressoAtual">Itens completados</param>
        /// <param name="progressoTotal">Total de itens</param>
        private void AlterarProgresso(int progressoAtual, int progressoTotal)
        {
            // Maximum is set before Value because a Value outside Minimum..Maximum throws. For
            // example, a 35-record file gives 35/16 = 2 packets plus one for the remainder, so
            // Maximum becomes 3 and Value goes through 0, 1, 2 and 3.
            this.pbGravacao.Maximum = progressoTotal;
            this.pbGravacao.Value = progressoAtual;
            Application.DoEvents();
        }

        /// <summary>
        /// Turns a bootloader return code into an error box plus a log entry. Sucesso returns
        /// silently, and any code not listed shows nothing.
        /// </summary>
        private void ExibeErroBootloader(RetornoBootloader erro)
        {
            switch (erro)
            {
                case RetornoBootloader.Sucesso:
                    return;
                // Buffer overflow and read-back mismatch share the same message and code 3001.
                case RetornoBootloader.TamanhoBufferExcedido:
                case RetornoBootloader.FalhaVerificacao:
                    MessageBox.Show(this, "Ocorreu um erro ao atualizar o firmware.", "Erro 3001", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    this.log.AdicionarErro("Erro 3001 - Ocorreu um erro ao atualizar o firmware.");
                    break;
                case RetornoBootloader.ErroAberturaArquivo:
                    MessageBox.Show(this, "Ocorreu um erro ao carregar o arquivo.", "Erro 3002", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    this.log.AdicionarErro("Erro 3002 - Ocorreu um erro ao carregar o arquivo.");
                    break;
                case RetornoBootloader.ArquivoNaoFoiAberto:
                    MessageBox.Show(this, "Ocorreu um erro ao carregar o arquivo.", "Erro 3003", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    this.log.AdicionarErro("Erro 3003 - Ocorreu um erro ao carregar o arquivo.");
                    break;
                case RetornoBootloader.FalhaImportacaoArquivo:
                    MessageBox.Show(this, "Ocorreu uma erro na leitura do arquivo.", "Erro 3004", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    this.log.AdicionarErro("Erro 3004 - Ocorreu uma erro na leitura do arquivo.");
                    break;
                case RetornoBootloader.ArquivoHexInvalido:
                    MessageBox.Show(this, "O arquivo selecionado é inválido.", "Erro 3005", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    this.log.AdicionarErro("Erro 3005 - O arquivo selecionado é inválido.");
                    break;
                case RetornoBootloader.Timeout:
                    MessageBox.Show(this, "Não foi possível obter resposta do equipamento.", "Erro 3006", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    this.log.AdicionarErro("Erro 3006 - O Não foi possível obter resposta do equipamento.");
                    break;
            }
        }

        /// <summary>
        /// Exibe os equipamentos disponíveis na rede
        /// </summary>
        private void ListarEquipamentos()
        {
            // Builds a fresh ProtocoloDados for each refresh, separate from the one used when
            // connecting.
            ProtocoloDados protocoloDados = new ProtocoloDados();
            TibboInfo[] equipamentos = protocoloDados.ListarEquipamentos();

            // The binding is cleared first so that the new array replaces the earlier list.
            this.cmbIP.DataSource = null;
            this.cmbIP.Items.AddRange(equipamentos);
            this.cmbIP.DataSource = equipamentos;
            // Display and value both use IP, so cmbIP.Text is the IP string that the connection
            // code reads.
            this.cmbIP.DisplayMember = "IP";
            this.cmbIP.ValueMember = "IP";
        }

        /// <summary>
        /// Conecta ao equipamento.
        /// </summary>
        private void ConectarEquipamento()
        {
            // Up to three attempts. In a do-while, continue jumps to the loop condition, so a
            // failed login, bootloader enable or property read each uses up one attempt.
            ProtocoloDados protocoloDados = new ProtocoloDados();
            Boolean Sucesso = false;
            Int32 NumTentativas = 0;

            // 3 tentativas de conexão
            do
            {
                try
                {
                    // The counter goes up before the label is set, so the first pass shows
                    // "Tentativa 1 de 3".
                    NumTentativas++;
                    this.lblMicro.Text = "Conectando...";
                    this.lblStatus.Text = string.Format("Tentativa {0} de 3", NumTentativas);
                    // Repaints the two labels before the blocking network calls that follow.
                    Application.DoEvents();

                    Cursor.Current = Cursors.WaitCursor;
                    try
                    {
                        // Primeira tentativa de conexão verifica se há outra conexão estabelecida com o equipamento
                        if (NumTentativas == 1 && protocoloDados.VerificarConexaoAtiva(this.cmbIP.Text))
                        {
                            MessageBox.Show(this, "Outro software já estabeleceu uma conexão com o equipamento. Para prosseguir com a atualização do firmware, será necessário encerrar todas as conexões com o equipamento.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            // Leaves the whole method, which skips the remaining attempts and the
                            // final error box. The finally block still restores the cursor.
                            return;
                        }

                        // Estabelece conexão TCP/IP com o equipamento
                        bool Conectado = protocoloDados.Conectar(this.cmbIP.Text);
                        if (Conectado)
                        {
                            // Faz login no equipamento para conseguir alterar opções de comunicação
                            if (!protocoloDados.LogarManutencao())
                            {
                                this.log.AdicionarErro("Não foi possível efetuar o login no equipamento.");
                                // Disconnects so that the next attempt starts with a new Conectar
                                // on the same protocoloDados object.
                                protocoloDados.Desconectar();
                                continue;
                            }

                            // Habilita o modo Bootloader no equipamento, caso não tenha sido habilitado
                            if (!protocoloDados.HabilitarBootloader())
                            {
                                // Logged, not shown. The operator only sees the final error box if
                                // all three attempts fail.
                                this.log.AdicionarErro("Não foi possível habilitar o modo bootloader.");
                                protocoloDados.Desconectar();
                                continue;
                            }
                        }
                        this.bootLoader.ConectarPIC();
                    }
                        // Finalmente
                    finally
                    {
                        // Restores the cursor even when an exception or the early return leaves
                        // the try block.
                        Cursor.Current = Cursors.Default;
                    }

                    // Executa o comando ReadVersion e atualiza os labels do formulário
                    RetornoBootloader retorno = this.bootLoader.ObterPropriedades();
                    // A failed property read shows a dialog on every attempt, so up to three error
                    // boxes can appear before the final one.
                    if (retorno != RetornoBootloader.Sucesso)
                    {
                        ExibeErroBootloader(retorno);
                        this.bootLoader.DesconectarPIC();
                        continue;
                    }

                    // Runs only after ObterPropriedades succeeds, because STS_FORM_CONECTADO reads
                    // the version and DeviceID from it.
                    this.PrepararFormulario(STS_FORM_CONECTADO);
                    this.log.AdicionarInformacao(string.Format("Conexão estabelecida no host {0}. Versão Bootloader: {1}.{2} {3}", this.cmbIP.Text, this.bootLoader.Propriedades.VersaoH, this.bootLoader.Propriedades.VersaoL, this.bootLoader.Propriedades.DeviceID));
                    Sucesso = true;
                }
                // Erro na tentativa de conexão com o equipamento.
                catch (Exception e)
                {
                    // The exception is only logged, and the loop goes on to the next attempt while
                    // fewer than three have been made.
                    this.log.AdicionarExcecao("Ocorreu um erro na tentativa de estabelecer a conexão com o equipamento.", e);
                }
            }
            // Repete o processo de conexão
            while (!Sucesso && NumTentativas < 3);

            // Reached after three unsuccessful attempts. It is not reached after the early return
            // for an already active connection.
            if (!Sucesso)
            {
                MessageBox.Show(this, "Não foi possível estabelecer a conexão com o equipamento.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void button3_Click(object sender, EventArgs e)
        {
            this.bootLoader.DesconectarPIC();
        }

        private void button4_Click(object sender, EventArgs e)
        {
            if (this.bootLoader.ApagarFlash() == RetornoBootloader.Sucesso)
            {
                MessageBox.Show("Flash apagada com sucesso!");
            }
            else
            {
                MessageBox.Show("Erro");
            }
        }

        /// <summary>
        /// Evento de clique no botão de selecionar imagem. Abre uma janela para seleção de arquivo binário
        /// </summary>
        /// <param name="sender">Controle que gerou o evento</param>
        /// <param name="e">Parametros do evento</param>
        private void BtnSelArquivo_Click(object sender, EventArgs e)
        {
            // If the dialog is cancelled, the file box and the form state stay as they were.
            if (this.ofdFirmware.ShowDialog() == DialogResult.OK)
            {
                this.edtArquivo.Text = this.ofdFirmware.FileName;
                // Enables the write button, and leaves the file button enabled so another file can
                // be chosen.
                this.PrepararFormulario(STS_FORM_ARQUIVO_SEL);
            }
        }

        /// <summary>
        /// Grava o firmware selecionado no PIC atráves do bootloader
        /// </summary>
        private void btnGravarFirmware_Click(object sender, EventArgs e)
        {
            // Disables all inputs before the long blocking write begins.
            this.PrepararFormulario(STS_FORM_GRAVANDO);

            this.log.AdicionarInformacao(string.Format("Iniciando gravação do firmware a partir do arquivo {0}.", this.edtArquivo.Text));

            Cursor.Current = Cursors.WaitCursor;
            RetornoBootloader retorno;
            try
            {
                // Imports the hex file and erases flash. It then writes 16-record blocks, reading
                // each one back to check it, confirms the write and resets the device, raising
                // OnStatus and OnProgresso along the way.
                retorno = this.bootLoader.GravarFirmware(this.edtArquivo.Text);
            }
            finally
            {
                // Restores the cursor even if GravarFirmware throws. Such an exception then passes
                // out of the click handler.
                Cursor.Current = Cursors.Default;
            }

            // Covers every non-success code, including import errors from before any erase and a
            // read-back mismatch on any block.
            if (retorno != RetornoBootloader.Sucesso)
            {
                ExibeErroBootloader(retorno);
                // Still connected to the PIC: choosing a file again allows another attempt.
                this.PrepararFormulario(STS_FORM_CONECTADO);
                return;
            }

            // On success the device has already been sent the reset command, so the channel is
            // closed and the form goes back to its starting state.
            this.bootLoader.DesconectarPIC();
            this.log.AdicionarInformacao("Firmware gravado com sucesso!");
            MessageBox.Show(this, "Firmware gravado com sucesso!", this.Text);
            // Empties the file box and the labels and hides the progress bar, ready for the next
            // device.
            this.PrepararFormulario(STS_FORM_DESCONECTADO);
        }

        private ComboBox cmbIP;

        /// <summary>
        /// Evento de clique no botão Conectar do formulário
        /// </summary>
        /// <param name="sender">Controle que gerou o evento</param>
        /// <param name="e">Parametros do evento</param>
        private void btnConectar_Click(object sender, EventArgs e)
        {
            // A new channel is built from the combo's IP text, with 5151 passed as given.
            this.canalComm = new CanalNT(this.cmbIP.Text, 5151);
            this.bootLoader = new Bootloader(this.canalComm);
            // Both handlers are attached to this new instance before any write, because
            // GravarFirmware raises these events while it writes.
            this.bootLoader.OnStatus += this.AlterarMsgStatus;
            this.bootLoader.OnProgresso += this.AlterarProgresso;

            this.ConectarEquipamento();
        }

        /// <summary>
        /// Evento de pressionar tecla no textbox do arquivo. Bloqueia o objeto contra oberscrita pelo teclado ou inclusão de colagem do arquivo
        /// </summary>
        /// <param name="sender">Controle que gerou o evento</param>
        /// <param name="e">Parametros do evento</param>
        private void edtArquivo_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Replacing the typed character with '\0' means keystrokes add no text, so the path
            // normally comes only from the file dialog.
            e.KeyChar = Convert.ToChar(0);
        }

        private void btnListarEquipamentos_Click(object sender, EventArgs e)
        {
            // Rebuilds the IP list with the same discovery used at startup.
            this.ListarEquipamentos();
        }
    }
}
