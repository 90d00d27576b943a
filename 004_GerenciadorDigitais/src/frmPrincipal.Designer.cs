namespace GerenciadorDigitais
{
    partial class frmPrincipal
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPrincipal));
            this.gdvDigitais = new System.Windows.Forms.DataGridView();
            this.btnCarregar = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.btnCadastrar = new System.Windows.Forms.Button();
            this.btnExcluir = new System.Windows.Forms.Button();
            this.btnReconhecimento = new System.Windows.Forms.Button();
            this.btnConverterDigital = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.gdvDigitais)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // gdvDigitais
            // 
            this.gdvDigitais.AllowUserToAddRows = false;
            this.gdvDigitais.AllowUserToDeleteRows = false;
            this.gdvDigitais.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.gdvDigitais.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.gdvDigitais.Location = new System.Drawing.Point(6, 34);
            this.gdvDigitais.Name = "gdvDigitais";
            this.gdvDigitais.RowHeadersWidth = 25;
            this.gdvDigitais.Size = new System.Drawing.Size(176, 208);
            this.gdvDigitais.TabIndex = 1;
            // 
            // btnCarregar
            // 
            this.btnCarregar.Location = new System.Drawing.Point(192, 216);
            this.btnCarregar.Name = "btnCarregar";
            this.btnCarregar.Size = new System.Drawing.Size(144, 23);
            this.btnCarregar.TabIndex = 2;
            this.btnCarregar.Text = "Carregar Banco de dados";
            this.btnCarregar.UseVisualStyleBackColor = true;
            this.btnCarregar.Click += new System.EventHandler(this.btnCarregar_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(7, 5);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(120, 24);
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            // 
            // btnCadastrar
            // 
            this.btnCadastrar.Location = new System.Drawing.Point(192, 40);
            this.btnCadastrar.Name = "btnCadastrar";
            this.btnCadastrar.Size = new System.Drawing.Size(144, 23);
            this.btnCadastrar.TabIndex = 4;
            this.btnCadastrar.Text = "Cadastrar digitais";
            this.btnCadastrar.UseVisualStyleBackColor = true;
            this.btnCadastrar.Click += new System.EventHandler(this.btnCadastrar_Click);
            // 
            // btnExcluir
            // 
            this.btnExcluir.Location = new System.Drawing.Point(192, 72);
            this.btnExcluir.Name = "btnExcluir";
            this.btnExcluir.Size = new System.Drawing.Size(144, 23);
            this.btnExcluir.TabIndex = 5;
            this.btnExcluir.Text = "Excluir digital";
            this.btnExcluir.UseVisualStyleBackColor = true;
            this.btnExcluir.Click += new System.EventHandler(this.btnExcluir_Click);
            // 
            // btnReconhecimento
            // 
            this.btnReconhecimento.Location = new System.Drawing.Point(192, 104);
            this.btnReconhecimento.Name = "btnReconhecimento";
            this.btnReconhecimento.Size = new System.Drawing.Size(144, 23);
            this.btnReconhecimento.TabIndex = 6;
            this.btnReconhecimento.Text = "Reconhecimento digital";
            this.btnReconhecimento.UseVisualStyleBackColor = true;
            this.btnReconhecimento.Click += new System.EventHandler(this.btnReconhecimento_Click);
            // 
            // btnConverterDigital
            // 
            this.btnConverterDigital.Location = new System.Drawing.Point(192, 136);
            this.btnConverterDigital.Name = "btnConverterDigital";
            this.btnConverterDigital.Size = new System.Drawing.Size(144, 23);
            this.btnConverterDigital.TabIndex = 7;
            this.btnConverterDigital.Text = "Conversão digital";
            this.btnConverterDigital.UseVisualStyleBackColor = true;
            // 
            // frmPrincipal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(340, 254);
            this.Controls.Add(this.btnConverterDigital);
            this.Controls.Add(this.btnReconhecimento);
            this.Controls.Add(this.btnExcluir);
            this.Controls.Add(this.btnCadastrar);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btnCarregar);
            this.Controls.Add(this.gdvDigitais);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmPrincipal";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Gerenciador Digitais";
            this.Load += new System.EventHandler(this.frmPrincipal_Load);
            ((System.ComponentModel.ISupportInitialize)(this.gdvDigitais)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView gdvDigitais;
        private System.Windows.Forms.Button btnCarregar;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button btnCadastrar;
        private System.Windows.Forms.Button btnExcluir;
        private System.Windows.Forms.Button btnReconhecimento;
        private System.Windows.Forms.Button btnConverterDigital;
    }
}
