namespace Teste_Comunicador
{
    partial class FPrincipal
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FPrincipal));
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.stripErro = new System.Windows.Forms.ToolStripStatusLabel();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.gpbEquipamento = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.edtSenha = new System.Windows.Forms.MaskedTextBox();
            this.btnDesconectar = new System.Windows.Forms.Button();
            this.btnConectar = new System.Windows.Forms.Button();
            this.btnRemover = new System.Windows.Forms.Button();
            this.btnAdicionar = new System.Windows.Forms.Button();
            this.lvwComunicador = new System.Windows.Forms.ListView();
            this.lblAbrirLog = new System.Windows.Forms.Label();
            this.mnsMenuTarefas = new System.Windows.Forms.MenuStrip();
            this.tsmFerramentas = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmAtualizacao = new System.Windows.Forms.ToolStripMenuItem();
            this.dataEHoraToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ajustarToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.obterToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.gerenciadorBiomêtricoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.coletaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.liberarAcessoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.formatarMemóriaToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exportarDigitaisToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.gpbAcesso = new System.Windows.Forms.GroupBox();
            this.cbkRRD = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lblSegundos = new System.Windows.Forms.Label();
            this.nudTempoAtraso = new System.Windows.Forms.NumericUpDown();
            this.ckbAtrasarResposta = new System.Windows.Forms.CheckBox();
            this.mmDadosRecebidos = new System.Windows.Forms.TextBox();
            this.edtTexto2 = new System.Windows.Forms.TextBox();
            this.edtTexto1 = new System.Windows.Forms.TextBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblAcesso = new System.Windows.Forms.Label();
            this.ckbExigeBiometria = new System.Windows.Forms.CheckBox();
            this.cmbAcaoAcesso = new System.Windows.Forms.ComboBox();
            this.sfdColeta = new System.Windows.Forms.SaveFileDialog();
            this.ckbReconectar = new System.Windows.Forms.CheckBox();
            this.cbkMsgPadrao = new System.Windows.Forms.CheckBox();
            this.cbkShowProgressExportFinger = new System.Windows.Forms.CheckBox();
            this.statusStrip1.SuspendLayout();
            this.gpbEquipamento.SuspendLayout();
            this.mnsMenuTarefas.SuspendLayout();
            this.gpbAcesso.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudTempoAtraso)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.stripErro});
            this.statusStrip1.Location = new System.Drawing.Point(0, 464);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(751, 22);
            this.statusStrip1.TabIndex = 1;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // stripErro
            // 
            this.stripErro.Name = "stripErro";
            this.stripErro.Size = new System.Drawing.Size(0, 17);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.LightYellow;
            this.imageList1.Images.SetKeyName(0, "catraca__tratadaSAIDA.bmp");
            this.imageList1.Images.SetKeyName(1, "catraca__tratadaENT2.bmp");
            // 
            // gpbEquipamento
            // 
            this.gpbEquipamento.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gpbEquipamento.Controls.Add(this.label1);
            this.gpbEquipamento.Controls.Add(this.edtSenha);
            this.gpbEquipamento.Controls.Add(this.btnDesconectar);
            this.gpbEquipamento.Controls.Add(this.btnConectar);
            this.gpbEquipamento.Controls.Add(this.btnRemover);
            this.gpbEquipamento.Controls.Add(this.btnAdicionar);
            this.gpbEquipamento.Controls.Add(this.lvwComunicador);
            this.gpbEquipamento.Location = new System.Drawing.Point(12, 32);
            this.gpbEquipamento.Name = "gpbEquipamento";
            this.gpbEquipamento.Size = new System.Drawing.Size(721, 176);
            this.gpbEquipamento.TabIndex = 5;
            this.gpbEquipamento.TabStop = false;
            this.gpbEquipamento.Text = "Equipamentos";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(181, 144);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(109, 13);
            this.label1.TabIndex = 10;
            this.label1.Text = "Senha Comunicação:";
            // 
            // edtSenha
            // 
            this.edtSenha.Location = new System.Drawing.Point(296, 141);
            this.edtSenha.Mask = "999999";
            this.edtSenha.Name = "edtSenha";
            this.edtSenha.Size = new System.Drawing.Size(48, 20);
            this.edtSenha.TabIndex = 9;
            this.edtSenha.Text = "100001";
            // 
            // btnDesconectar
            // 
            this.btnDesconectar.Location = new System.Drawing.Point(88, 138);
            this.btnDesconectar.Name = "btnDesconectar";
            this.btnDesconectar.Size = new System.Drawing.Size(83, 23);
            this.btnDesconectar.TabIndex = 8;
            this.btnDesconectar.Text = "Desconectar";
            this.btnDesconectar.UseVisualStyleBackColor = true;
            this.btnDesconectar.Click += new System.EventHandler(this.Desconectar_Click);
            // 
            // btnConectar
            // 
            this.btnConectar.Location = new System.Drawing.Point(8, 138);
            this.btnConectar.Name = "btnConectar";
            this.btnConectar.Size = new System.Drawing.Size(75, 23);
            this.btnConectar.TabIndex = 7;
            this.btnConectar.Text = "Conectar";
            this.btnConectar.UseVisualStyleBackColor = true;
            this.btnConectar.Click += new System.EventHandler(this.Conectar_Click);
            // 
            // btnRemover
            // 
            this.btnRemover.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRemover.Location = new System.Drawing.Point(624, 144);
            this.btnRemover.Name = "btnRemover";
            this.btnRemover.Size = new System.Drawing.Size(90, 27);
            this.btnRemover.TabIndex = 6;
            this.btnRemover.Text = "Remover";
            this.btnRemover.UseVisualStyleBackColor = true;
            this.btnRemover.Click += new System.EventHandler(this.btnRemover_Click);
            // 
            // btnAdicionar
            // 
            this.btnAdicionar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnAdicionar.Location = new System.Drawing.Point(528, 144);
            this.btnAdicionar.Name = "btnAdicionar";
            this.btnAdicionar.Size = new System.Drawing.Size(90, 27);
            this.btnAdicionar.TabIndex = 5;
            this.btnAdicionar.Text = "Adicionar...";
            this.btnAdicionar.UseVisualStyleBackColor = true;
            this.btnAdicionar.Click += new System.EventHandler(this.btnAdicionar_Click);
            // 
            // lvwComunicador
            // 
            this.lvwComunicador.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lvwComunicador.LargeImageList = this.imageList1;
            this.lvwComunicador.Location = new System.Drawing.Point(6, 19);
            this.lvwComunicador.MultiSelect = false;
            this.lvwComunicador.Name = "lvwComunicador";
            this.lvwComunicador.Size = new System.Drawing.Size(710, 117);
            this.lvwComunicador.TabIndex = 4;
            this.lvwComunicador.UseCompatibleStateImageBehavior = false;
            this.lvwComunicador.VirtualMode = true;
            this.lvwComunicador.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler(this.lvwComunicador_RetrieveVirtualItem);
            // 
            // lblAbrirLog
            // 
            this.lblAbrirLog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblAbrirLog.AutoSize = true;
            this.lblAbrirLog.BackColor = System.Drawing.SystemColors.Control;
            this.lblAbrirLog.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lblAbrirLog.ForeColor = System.Drawing.SystemColors.ActiveCaption;
            this.lblAbrirLog.Location = new System.Drawing.Point(696, 448);
            this.lblAbrirLog.Name = "lblAbrirLog";
            this.lblAbrirLog.Size = new System.Drawing.Size(49, 13);
            this.lblAbrirLog.TabIndex = 10;
            this.lblAbrirLog.Text = "Abrir Log";
            this.lblAbrirLog.Click += new System.EventHandler(this.lblAbrirLog_Click);
            // 
            // mnsMenuTarefas
            // 
            this.mnsMenuTarefas.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmFerramentas});
            this.mnsMenuTarefas.Location = new System.Drawing.Point(0, 0);
            this.mnsMenuTarefas.Name = "mnsMenuTarefas";
            this.mnsMenuTarefas.Size = new System.Drawing.Size(751, 24);
            this.mnsMenuTarefas.TabIndex = 13;
            this.mnsMenuTarefas.Text = "menuStrip1";
            // 
            // tsmFerramentas
            // 
            this.tsmFerramentas.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmAtualizacao,
            this.dataEHoraToolStripMenuItem,
            this.gerenciadorBiomêtricoToolStripMenuItem,
            this.coletaToolStripMenuItem,
            this.liberarAcessoToolStripMenuItem,
            this.formatarMemóriaToolStripMenuItem,
            this.exportarDigitaisToolStripMenuItem});
            this.tsmFerramentas.Name = "tsmFerramentas";
            this.tsmFerramentas.Size = new System.Drawing.Size(80, 20);
            this.tsmFerramentas.Text = "Ferramentas";
            // 
            // tsmAtualizacao
            // 
            this.tsmAtualizacao.Name = "tsmAtualizacao";
            this.tsmAtualizacao.Size = new System.Drawing.Size(195, 22);
            this.tsmAtualizacao.Text = "Atualização";
            this.tsmAtualizacao.Click += new System.EventHandler(this.tsmAtualizacao_Click);
            // 
            // dataEHoraToolStripMenuItem
            // 
            this.dataEHoraToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ajustarToolStripMenuItem,
            this.obterToolStripMenuItem});
            this.dataEHoraToolStripMenuItem.Name = "dataEHoraToolStripMenuItem";
            this.dataEHoraToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
            this.dataEHoraToolStripMenuItem.Text = "Data e Hora";
            // 
            // ajustarToolStripMenuItem
            // 
            this.ajustarToolStripMenuItem.Name = "ajustarToolStripMenuItem";
            this.ajustarToolStripMenuItem.Size = new System.Drawing.Size(120, 22);
            this.ajustarToolStripMenuItem.Text = "Ajustar";
            this.ajustarToolStripMenuItem.Click += new System.EventHandler(this.ajustarToolStripMenuItem_Click);
            // 
            // obterToolStripMenuItem
            // 
            this.obterToolStripMenuItem.Name = "obterToolStripMenuItem";
            this.obterToolStripMenuItem.Size = new System.Drawing.Size(120, 22);
            this.obterToolStripMenuItem.Text = "Obter";
            this.obterToolStripMenuItem.Click += new System.EventHandler(this.obterToolStripMenuItem_Click);
            // 
            // gerenciadorBiomêtricoToolStripMenuItem
            // 
            this.gerenciadorBiomêtricoToolStripMenuItem.Name = "gerenciadorBiomêtricoToolStripMenuItem";
            this.gerenciadorBiomêtricoToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
            this.gerenciadorBiomêtricoToolStripMenuItem.Text = "Gerenciador Biométrico";
            this.gerenciadorBiomêtricoToolStripMenuItem.Click += new System.EventHandler(this.gerenciadorBiomêtricoToolStripMenuItem_Click);
            // 
            // coletaToolStripMenuItem
            // 
            this.coletaToolStripMenuItem.Name = "coletaToolStripMenuItem";
            this.coletaToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
            this.coletaToolStripMenuItem.Text = "Coleta";
            this.coletaToolStripMenuItem.Click += new System.EventHandler(this.coletaToolStripMenuItem_Click);
            // 
            // liberarAcessoToolStripMenuItem
            // 
            this.liberarAcessoToolStripMenuItem.Name = "liberarAcessoToolStripMenuItem";
            this.liberarAcessoToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
            this.liberarAcessoToolStripMenuItem.Text = "Liberar acesso";
            this.liberarAcessoToolStripMenuItem.Click += new System.EventHandler(this.liberarAcessoToolStripMenuItem_Click);
            // 
            // formatarMemóriaToolStripMenuItem
            // 
            this.formatarMemóriaToolStripMenuItem.Name = "formatarMemóriaToolStripMenuItem";
            this.formatarMemóriaToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
            this.formatarMemóriaToolStripMenuItem.Text = "Formatar memória";
            this.formatarMemóriaToolStripMenuItem.Click += new System.EventHandler(this.formatarMemóriaToolStripMenuItem_Click);
            // 
            // exportarDigitaisToolStripMenuItem
            // 
            this.exportarDigitaisToolStripMenuItem.Name = "exportarDigitaisToolStripMenuItem";
            this.exportarDigitaisToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
            this.exportarDigitaisToolStripMenuItem.Text = "Exportar Digitais";
            this.exportarDigitaisToolStripMenuItem.Click += new System.EventHandler(this.exportarDigitaisToolStripMenuItem_Click);
            // 
            // gpbAcesso
            // 
            this.gpbAcesso.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.gpbAcesso.Controls.Add(this.cbkRRD);
            this.gpbAcesso.Controls.Add(this.groupBox1);
            this.gpbAcesso.Controls.Add(this.mmDadosRecebidos);
            this.gpbAcesso.Controls.Add(this.edtTexto2);
            this.gpbAcesso.Controls.Add(this.edtTexto1);
            this.gpbAcesso.Controls.Add(this.pictureBox1);
            this.gpbAcesso.Controls.Add(this.lblAcesso);
            this.gpbAcesso.Controls.Add(this.ckbExigeBiometria);
            this.gpbAcesso.Controls.Add(this.cmbAcaoAcesso);
            this.gpbAcesso.Location = new System.Drawing.Point(8, 208);
            this.gpbAcesso.Name = "gpbAcesso";
            this.gpbAcesso.Size = new System.Drawing.Size(736, 232);
            this.gpbAcesso.TabIndex = 14;
            this.gpbAcesso.TabStop = false;
            this.gpbAcesso.Text = " Simulação de acesso ";
            // 
            // cbkRRD
            // 
            this.cbkRRD.AutoSize = true;
            this.cbkRRD.Location = new System.Drawing.Point(128, 47);
            this.cbkRRD.Name = "cbkRRD";
            this.cbkRRD.Size = new System.Drawing.Size(171, 17);
            this.cbkRRD.TabIndex = 20;
            this.cbkRRD.Text = "Utilizar reconhecimento remoto";
            this.cbkRRD.UseVisualStyleBackColor = true;
            this.cbkRRD.CheckedChanged += new System.EventHandler(this.cbkRRD_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lblSegundos);
            this.groupBox1.Controls.Add(this.nudTempoAtraso);
            this.groupBox1.Controls.Add(this.ckbAtrasarResposta);
            this.groupBox1.Location = new System.Drawing.Point(373, 17);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(135, 47);
            this.groupBox1.TabIndex = 19;
            this.groupBox1.TabStop = false;
            // 
            // lblSegundos
            // 
            this.lblSegundos.AutoSize = true;
            this.lblSegundos.Enabled = false;
            this.lblSegundos.Location = new System.Drawing.Point(55, 23);
            this.lblSegundos.Name = "lblSegundos";
            this.lblSegundos.Size = new System.Drawing.Size(53, 13);
            this.lblSegundos.TabIndex = 2;
            this.lblSegundos.Text = "segundos";
            // 
            // nudTempoAtraso
            // 
            this.nudTempoAtraso.Enabled = false;
            this.nudTempoAtraso.Location = new System.Drawing.Point(6, 21);
            this.nudTempoAtraso.Maximum = new decimal(new int[] {
            50,
            0,
            0,
            0});
            this.nudTempoAtraso.Name = "nudTempoAtraso";
            this.nudTempoAtraso.Size = new System.Drawing.Size(44, 20);
            this.nudTempoAtraso.TabIndex = 1;
            this.nudTempoAtraso.Value = new decimal(new int[] {
            10,
            0,
            0,
            0});
            // 
            // ckbAtrasarResposta
            // 
            this.ckbAtrasarResposta.AutoSize = true;
            this.ckbAtrasarResposta.Location = new System.Drawing.Point(6, 0);
            this.ckbAtrasarResposta.Name = "ckbAtrasarResposta";
            this.ckbAtrasarResposta.Size = new System.Drawing.Size(102, 17);
            this.ckbAtrasarResposta.TabIndex = 0;
            this.ckbAtrasarResposta.Text = "Atrasar resposta";
            this.ckbAtrasarResposta.UseVisualStyleBackColor = true;
            this.ckbAtrasarResposta.CheckedChanged += new System.EventHandler(this.ckbAtrasarResposta_CheckedChanged);
            // 
            // mmDadosRecebidos
            // 
            this.mmDadosRecebidos.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.mmDadosRecebidos.Location = new System.Drawing.Point(8, 68);
            this.mmDadosRecebidos.Multiline = true;
            this.mmDadosRecebidos.Name = "mmDadosRecebidos";
            this.mmDadosRecebidos.ReadOnly = true;
            this.mmDadosRecebidos.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.mmDadosRecebidos.Size = new System.Drawing.Size(720, 140);
            this.mmDadosRecebidos.TabIndex = 18;
            // 
            // edtTexto2
            // 
            this.edtTexto2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.edtTexto2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(167)))), ((int)(((byte)(202)))), ((int)(((byte)(56)))));
            this.edtTexto2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.edtTexto2.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.edtTexto2.Font = new System.Drawing.Font("PixelPoint", 12.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.edtTexto2.Location = new System.Drawing.Point(547, 36);
            this.edtTexto2.MaxLength = 16;
            this.edtTexto2.Name = "edtTexto2";
            this.edtTexto2.Size = new System.Drawing.Size(157, 19);
            this.edtTexto2.TabIndex = 17;
            this.edtTexto2.Text = "   BEM VINDO";
            this.edtTexto2.WordWrap = false;
            // 
            // edtTexto1
            // 
            this.edtTexto1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.edtTexto1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(167)))), ((int)(((byte)(202)))), ((int)(((byte)(56)))));
            this.edtTexto1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.edtTexto1.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.edtTexto1.Font = new System.Drawing.Font("PixelPoint", 12.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.edtTexto1.Location = new System.Drawing.Point(547, 16);
            this.edtTexto1.MaxLength = 16;
            this.edtTexto1.Name = "edtTexto1";
            this.edtTexto1.Size = new System.Drawing.Size(181, 19);
            this.edtTexto1.TabIndex = 16;
            this.edtTexto1.Text = "ACESSO LIBERADO";
            this.edtTexto1.WordWrap = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(545, 11);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(183, 45);
            this.pictureBox1.TabIndex = 15;
            this.pictureBox1.TabStop = false;
            // 
            // lblAcesso
            // 
            this.lblAcesso.AutoSize = true;
            this.lblAcesso.Location = new System.Drawing.Point(8, 24);
            this.lblAcesso.Name = "lblAcesso";
            this.lblAcesso.Size = new System.Drawing.Size(45, 13);
            this.lblAcesso.TabIndex = 14;
            this.lblAcesso.Text = "Acesso:";
            // 
            // ckbExigeBiometria
            // 
            this.ckbExigeBiometria.AutoSize = true;
            this.ckbExigeBiometria.Location = new System.Drawing.Point(15, 47);
            this.ckbExigeBiometria.Name = "ckbExigeBiometria";
            this.ckbExigeBiometria.Size = new System.Drawing.Size(98, 17);
            this.ckbExigeBiometria.TabIndex = 13;
            this.ckbExigeBiometria.Text = "Exige Biometria";
            this.ckbExigeBiometria.UseVisualStyleBackColor = true;
            // 
            // cmbAcaoAcesso
            // 
            this.cmbAcaoAcesso.FormattingEnabled = true;
            this.cmbAcaoAcesso.Items.AddRange(new object[] {
            "Bloquear",
            "Liberar entrada",
            "Liberar saída",
            "Liberar E/S"});
            this.cmbAcaoAcesso.Location = new System.Drawing.Point(62, 21);
            this.cmbAcaoAcesso.Name = "cmbAcaoAcesso";
            this.cmbAcaoAcesso.Size = new System.Drawing.Size(121, 21);
            this.cmbAcaoAcesso.TabIndex = 12;
            this.cmbAcaoAcesso.Text = "Liberar E/S";
            this.cmbAcaoAcesso.SelectedIndexChanged += new System.EventHandler(this.cmbAcaoAcesso_SelectedIndexChanged);
            // 
            // sfdColeta
            // 
            this.sfdColeta.Filter = "Arquivo texto|*.txt";
            this.sfdColeta.OverwritePrompt = false;
            // 
            // ckbReconectar
            // 
            this.ckbReconectar.AutoSize = true;
            this.ckbReconectar.Location = new System.Drawing.Point(11, 444);
            this.ckbReconectar.Name = "ckbReconectar";
            this.ckbReconectar.Size = new System.Drawing.Size(146, 17);
            this.ckbReconectar.TabIndex = 11;
            this.ckbReconectar.Text = "Reconectar equipamento";
            this.ckbReconectar.UseVisualStyleBackColor = true;
            // 
            // cbkMsgPadrao
            // 
            this.cbkMsgPadrao.AutoSize = true;
            this.cbkMsgPadrao.Checked = true;
            this.cbkMsgPadrao.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbkMsgPadrao.Location = new System.Drawing.Point(155, 444);
            this.cbkMsgPadrao.Name = "cbkMsgPadrao";
            this.cbkMsgPadrao.Size = new System.Drawing.Size(191, 17);
            this.cbkMsgPadrao.TabIndex = 15;
            this.cbkMsgPadrao.Text = "Usar mensagem padrão bloqueado";
            this.cbkMsgPadrao.UseVisualStyleBackColor = true;
            // 
            // cbkShowProgressExportFinger
            // 
            this.cbkShowProgressExportFinger.AutoSize = true;
            this.cbkShowProgressExportFinger.Checked = true;
            this.cbkShowProgressExportFinger.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbkShowProgressExportFinger.Location = new System.Drawing.Point(352, 444);
            this.cbkShowProgressExportFinger.Name = "cbkShowProgressExportFinger";
            this.cbkShowProgressExportFinger.Size = new System.Drawing.Size(173, 17);
            this.cbkShowProgressExportFinger.TabIndex = 16;
            this.cbkShowProgressExportFinger.Text = "Exibir progresso Export. Digitais";
            this.cbkShowProgressExportFinger.UseVisualStyleBackColor = true;
            // 
            // FPrincipal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(751, 486);
            this.Controls.Add(this.cbkShowProgressExportFinger);
            this.Controls.Add(this.cbkMsgPadrao);
            this.Controls.Add(this.ckbReconectar);
            this.Controls.Add(this.gpbAcesso);
            this.Controls.Add(this.lblAbrirLog);
            this.Controls.Add(this.gpbEquipamento);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.mnsMenuTarefas);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FPrincipal";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Exemplo de comunicação on-line com o equipamento";
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.gpbEquipamento.ResumeLayout(false);
            this.gpbEquipamento.PerformLayout();
            this.mnsMenuTarefas.ResumeLayout(false);
            this.mnsMenuTarefas.PerformLayout();
            this.gpbAcesso.ResumeLayout(false);
            this.gpbAcesso.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudTempoAtraso)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel stripErro;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.GroupBox gpbEquipamento;
        private System.Windows.Forms.Button btnRemover;
        private System.Windows.Forms.Button btnAdicionar;
        private System.Windows.Forms.ListView lvwComunicador;
        private System.Windows.Forms.Button btnConectar;
        private System.Windows.Forms.Button btnDesconectar;
        private System.Windows.Forms.Label lblAbrirLog;
        private System.Windows.Forms.MenuStrip mnsMenuTarefas;
        private System.Windows.Forms.ToolStripMenuItem tsmFerramentas;
        private System.Windows.Forms.ToolStripMenuItem tsmAtualizacao;
        private System.Windows.Forms.GroupBox gpbAcesso;
        private System.Windows.Forms.CheckBox ckbExigeBiometria;
        private System.Windows.Forms.ComboBox cmbAcaoAcesso;
        private System.Windows.Forms.Label lblAcesso;
        private System.Windows.Forms.TextBox edtTexto2;
        private System.Windows.Forms.TextBox edtTexto1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TextBox mmDadosRecebidos;
        private System.Windows.Forms.ToolStripMenuItem dataEHoraToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ajustarToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem obterToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem gerenciadorBiomêtricoToolStripMenuItem;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label lblSegundos;
        private System.Windows.Forms.NumericUpDown nudTempoAtraso;
        private System.Windows.Forms.CheckBox ckbAtrasarResposta;
        private System.Windows.Forms.ToolStripMenuItem coletaToolStripMenuItem;
        private System.Windows.Forms.SaveFileDialog sfdColeta;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.MaskedTextBox edtSenha;
        private System.Windows.Forms.CheckBox ckbReconectar;
        private System.Windows.Forms.ToolStripMenuItem liberarAcessoToolStripMenuItem;
        private System.Windows.Forms.CheckBox cbkMsgPadrao;
        private System.Windows.Forms.CheckBox cbkRRD;        
        private System.Windows.Forms.ToolStripMenuItem formatarMemóriaToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exportarDigitaisToolStripMenuItem;
        private System.Windows.Forms.CheckBox cbkShowProgressExportFinger;
    }
}
