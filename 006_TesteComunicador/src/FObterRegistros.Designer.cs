namespace Teste_Comunicador
{
    partial class FObterRegistros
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FObterRegistros));
            this.gpbColeta = new System.Windows.Forms.GroupBox();
            this.gpbFiltro = new System.Windows.Forms.GroupBox();
            this.lblDataFinal = new System.Windows.Forms.Label();
            this.dtFinal = new System.Windows.Forms.DateTimePicker();
            this.dtInicial = new System.Windows.Forms.DateTimePicker();
            this.lblDataInicial = new System.Windows.Forms.Label();
            this.edtNomeArquivo = new System.Windows.Forms.TextBox();
            this.lblNomeArquivo = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.btnLocal = new System.Windows.Forms.Button();
            this.rdbRecuperacao = new System.Windows.Forms.RadioButton();
            this.edtCaminho = new System.Windows.Forms.MaskedTextBox();
            this.rdbColetaParcial = new System.Windows.Forms.RadioButton();
            this.label5 = new System.Windows.Forms.Label();
            this.btnColetar = new System.Windows.Forms.Button();
            this.btnFechar = new System.Windows.Forms.Button();
            this.fdgPasta = new System.Windows.Forms.FolderBrowserDialog();
            this.gpbColeta.SuspendLayout();
            this.gpbFiltro.SuspendLayout();
            this.SuspendLayout();
            // 
            // gpbColeta
            // 
            this.gpbColeta.Controls.Add(this.gpbFiltro);
            this.gpbColeta.Controls.Add(this.edtNomeArquivo);
            this.gpbColeta.Controls.Add(this.lblNomeArquivo);
            this.gpbColeta.Controls.Add(this.label1);
            this.gpbColeta.Controls.Add(this.btnLocal);
            this.gpbColeta.Controls.Add(this.rdbRecuperacao);
            this.gpbColeta.Controls.Add(this.edtCaminho);
            this.gpbColeta.Controls.Add(this.rdbColetaParcial);
            this.gpbColeta.Location = new System.Drawing.Point(4, 8);
            this.gpbColeta.Name = "gpbColeta";
            this.gpbColeta.Size = new System.Drawing.Size(436, 200);
            this.gpbColeta.TabIndex = 0;
            this.gpbColeta.TabStop = false;
            this.gpbColeta.Text = " Coleta ";
            // 
            // gpbFiltro
            // 
            this.gpbFiltro.Controls.Add(this.lblDataFinal);
            this.gpbFiltro.Controls.Add(this.dtFinal);
            this.gpbFiltro.Controls.Add(this.dtInicial);
            this.gpbFiltro.Controls.Add(this.lblDataInicial);
            this.gpbFiltro.Location = new System.Drawing.Point(6, 127);
            this.gpbFiltro.Name = "gpbFiltro";
            this.gpbFiltro.Size = new System.Drawing.Size(426, 65);
            this.gpbFiltro.TabIndex = 24;
            this.gpbFiltro.TabStop = false;
            this.gpbFiltro.Text = "Filtro";
            // 
            // lblDataFinal
            // 
            this.lblDataFinal.AutoSize = true;
            this.lblDataFinal.Location = new System.Drawing.Point(220, 16);
            this.lblDataFinal.Name = "lblDataFinal";
            this.lblDataFinal.Size = new System.Drawing.Size(55, 13);
            this.lblDataFinal.TabIndex = 27;
            this.lblDataFinal.Text = "Data Final";
            // 
            // dtFinal
            // 
            this.dtFinal.Location = new System.Drawing.Point(220, 36);
            this.dtFinal.Name = "dtFinal";
            this.dtFinal.Size = new System.Drawing.Size(200, 20);
            this.dtFinal.TabIndex = 26;
            // 
            // dtInicial
            // 
            this.dtInicial.CustomFormat = "";
            this.dtInicial.Location = new System.Drawing.Point(15, 36);
            this.dtInicial.MinDate = new System.DateTime(2000, 1, 1, 0, 0, 0, 0);
            this.dtInicial.Name = "dtInicial";
            this.dtInicial.Size = new System.Drawing.Size(200, 20);
            this.dtInicial.TabIndex = 25;
            this.dtInicial.Value = new System.DateTime(2011, 11, 18, 0, 0, 0, 0);
            // 
            // lblDataInicial
            // 
            this.lblDataInicial.AutoSize = true;
            this.lblDataInicial.Location = new System.Drawing.Point(12, 16);
            this.lblDataInicial.Name = "lblDataInicial";
            this.lblDataInicial.Size = new System.Drawing.Size(60, 13);
            this.lblDataInicial.TabIndex = 24;
            this.lblDataInicial.Text = "Data Inicial";
            // 
            // edtNomeArquivo
            // 
            this.edtNomeArquivo.Location = new System.Drawing.Point(16, 103);
            this.edtNomeArquivo.Name = "edtNomeArquivo";
            this.edtNomeArquivo.Size = new System.Drawing.Size(176, 20);
            this.edtNomeArquivo.TabIndex = 19;
            // 
            // lblNomeArquivo
            // 
            this.lblNomeArquivo.AutoSize = true;
            this.lblNomeArquivo.Location = new System.Drawing.Point(16, 87);
            this.lblNomeArquivo.Name = "lblNomeArquivo";
            this.lblNomeArquivo.Size = new System.Drawing.Size(95, 13);
            this.lblNomeArquivo.TabIndex = 18;
            this.lblNomeArquivo.Text = "Nome do arquivo *";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 43);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(152, 13);
            this.label1.TabIndex = 17;
            this.label1.Text = "Local armazenamento arquivo:";
            // 
            // btnLocal
            // 
            this.btnLocal.AutoEllipsis = true;
            this.btnLocal.Location = new System.Drawing.Point(403, 57);
            this.btnLocal.Name = "btnLocal";
            this.btnLocal.Size = new System.Drawing.Size(25, 23);
            this.btnLocal.TabIndex = 16;
            this.btnLocal.Text = "...";
            this.btnLocal.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            this.btnLocal.UseVisualStyleBackColor = true;
            this.btnLocal.Click += new System.EventHandler(this.btnLocal_Click);
            // 
            // rdbRecuperacao
            // 
            this.rdbRecuperacao.AutoSize = true;
            this.rdbRecuperacao.Location = new System.Drawing.Point(232, 16);
            this.rdbRecuperacao.Name = "rdbRecuperacao";
            this.rdbRecuperacao.Size = new System.Drawing.Size(137, 17);
            this.rdbRecuperacao.TabIndex = 1;
            this.rdbRecuperacao.TabStop = true;
            this.rdbRecuperacao.Text = "Recuperação de dados";
            this.rdbRecuperacao.UseVisualStyleBackColor = true;
            this.rdbRecuperacao.CheckedChanged += new System.EventHandler(this.rdbRecuperacao_CheckedChanged);
            // 
            // edtCaminho
            // 
            this.edtCaminho.Location = new System.Drawing.Point(16, 59);
            this.edtCaminho.Name = "edtCaminho";
            this.edtCaminho.Size = new System.Drawing.Size(384, 20);
            this.edtCaminho.TabIndex = 15;
            this.edtCaminho.Text = "c:\\";
            // 
            // rdbColetaParcial
            // 
            this.rdbColetaParcial.AutoSize = true;
            this.rdbColetaParcial.Location = new System.Drawing.Point(16, 16);
            this.rdbColetaParcial.Name = "rdbColetaParcial";
            this.rdbColetaParcial.Size = new System.Drawing.Size(90, 17);
            this.rdbColetaParcial.TabIndex = 0;
            this.rdbColetaParcial.TabStop = true;
            this.rdbColetaParcial.Text = "Coleta Parcial";
            this.rdbColetaParcial.UseVisualStyleBackColor = true;
            this.rdbColetaParcial.CheckedChanged += new System.EventHandler(this.rdbColetaParcial_CheckedChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(10, 251);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(363, 13);
            this.label5.TabIndex = 25;
            this.label5.Text = "* Para gerar o nome automático deixe o campo \"Nome arquivo\" em branco.";
            // 
            // btnColetar
            // 
            this.btnColetar.Location = new System.Drawing.Point(288, 223);
            this.btnColetar.Name = "btnColetar";
            this.btnColetar.Size = new System.Drawing.Size(75, 23);
            this.btnColetar.TabIndex = 26;
            this.btnColetar.Text = "&Coletar";
            this.btnColetar.UseVisualStyleBackColor = true;
            this.btnColetar.Click += new System.EventHandler(this.btnColetar_Click);
            // 
            // btnFechar
            // 
            this.btnFechar.Location = new System.Drawing.Point(365, 223);
            this.btnFechar.Name = "btnFechar";
            this.btnFechar.Size = new System.Drawing.Size(75, 23);
            this.btnFechar.TabIndex = 27;
            this.btnFechar.Text = "&Fechar";
            this.btnFechar.UseVisualStyleBackColor = true;
            this.btnFechar.Click += new System.EventHandler(this.btnFechar_Click);
            // 
            // FObterRegistros
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(456, 269);
            this.Controls.Add(this.btnFechar);
            this.Controls.Add(this.btnColetar);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.gpbColeta);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FObterRegistros";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Coletar Registros";
            this.gpbColeta.ResumeLayout(false);
            this.gpbColeta.PerformLayout();
            this.gpbFiltro.ResumeLayout(false);
            this.gpbFiltro.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.GroupBox gpbColeta;
        private System.Windows.Forms.RadioButton rdbRecuperacao;
        private System.Windows.Forms.RadioButton rdbColetaParcial;
        private System.Windows.Forms.TextBox edtNomeArquivo;
        private System.Windows.Forms.Label lblNomeArquivo;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnLocal;
        private System.Windows.Forms.MaskedTextBox edtCaminho;
        private System.Windows.Forms.GroupBox gpbFiltro;
        private System.Windows.Forms.Label lblDataFinal;
        private System.Windows.Forms.DateTimePicker dtFinal;
        private System.Windows.Forms.DateTimePicker dtInicial;
        private System.Windows.Forms.Label lblDataInicial;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button btnColetar;
        private System.Windows.Forms.Button btnFechar;
        private System.Windows.Forms.FolderBrowserDialog fdgPasta;
    }
}
