namespace GerenciadorDigitais
{
    partial class FReconhecimentoDigital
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FReconhecimentoDigital));
            this.btnLocalizar = new System.Windows.Forms.Button();
            this.lblDevice = new System.Windows.Forms.Label();
            this.comboDevice = new System.Windows.Forms.ComboBox();
            this.picImage = new System.Windows.Forms.PictureBox();
            this.edtLinha2 = new System.Windows.Forms.TextBox();
            this.edtLinha1 = new System.Windows.Forms.TextBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picImage)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // btnLocalizar
            // 
            this.btnLocalizar.Location = new System.Drawing.Point(48, 80);
            this.btnLocalizar.Name = "btnLocalizar";
            this.btnLocalizar.Size = new System.Drawing.Size(88, 23);
            this.btnLocalizar.TabIndex = 0;
            this.btnLocalizar.Text = "Buscar digital";
            this.btnLocalizar.UseVisualStyleBackColor = true;
            this.btnLocalizar.Click += new System.EventHandler(this.btnLocalizar_Click);
            // 
            // lblDevice
            // 
            this.lblDevice.AutoSize = true;
            this.lblDevice.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblDevice.ForeColor = System.Drawing.Color.Red;
            this.lblDevice.Location = new System.Drawing.Point(8, 112);
            this.lblDevice.Name = "lblDevice";
            this.lblDevice.Size = new System.Drawing.Size(127, 13);
            this.lblDevice.TabIndex = 8;
            this.lblDevice.Text = "Selecione dispositivo";
            // 
            // comboDevice
            // 
            this.comboDevice.FormattingEnabled = true;
            this.comboDevice.Location = new System.Drawing.Point(11, 127);
            this.comboDevice.Name = "comboDevice";
            this.comboDevice.Size = new System.Drawing.Size(144, 21);
            this.comboDevice.TabIndex = 7;
            // 
            // picImage
            // 
            this.picImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.picImage.Location = new System.Drawing.Point(224, 8);
            this.picImage.Name = "picImage";
            this.picImage.Size = new System.Drawing.Size(112, 136);
            this.picImage.TabIndex = 21;
            this.picImage.TabStop = false;
            // 
            // edtLinha2
            // 
            this.edtLinha2.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.edtLinha2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(167)))), ((int)(((byte)(202)))), ((int)(((byte)(56)))));
            this.edtLinha2.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.edtLinha2.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.edtLinha2.Font = new System.Drawing.Font("PixelPoint", 12.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.edtLinha2.Location = new System.Drawing.Point(16, 42);
            this.edtLinha2.MaxLength = 16;
            this.edtLinha2.Name = "edtLinha2";
            this.edtLinha2.ReadOnly = true;
            this.edtLinha2.Size = new System.Drawing.Size(192, 19);
            this.edtLinha2.TabIndex = 24;
            this.edtLinha2.Text = "AAAWAAAQAAAAAAWA";
            this.edtLinha2.WordWrap = false;
            // 
            // edtLinha1
            // 
            this.edtLinha1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.edtLinha1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(167)))), ((int)(((byte)(202)))), ((int)(((byte)(56)))));
            this.edtLinha1.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.edtLinha1.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.edtLinha1.Font = new System.Drawing.Font("PixelPoint", 12.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.edtLinha1.Location = new System.Drawing.Point(16, 24);
            this.edtLinha1.MaxLength = 16;
            this.edtLinha1.Name = "edtLinha1";
            this.edtLinha1.ReadOnly = true;
            this.edtLinha1.Size = new System.Drawing.Size(192, 19);
            this.edtLinha1.TabIndex = 23;
            this.edtLinha1.Text = "1234567890123456";
            this.edtLinha1.WordWrap = false;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(15, 16);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(194, 52);
            this.pictureBox1.TabIndex = 22;
            this.pictureBox1.TabStop = false;
            // 
            // FReconhecimentoDigital
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(343, 156);
            this.Controls.Add(this.edtLinha2);
            this.Controls.Add(this.edtLinha1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.picImage);
            this.Controls.Add(this.lblDevice);
            this.Controls.Add(this.comboDevice);
            this.Controls.Add(this.btnLocalizar);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FReconhecimentoDigital";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Reconhecimento Digital";
            this.Load += new System.EventHandler(this.FReconhecimentoDigital_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picImage)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.Windows.Forms.Button btnLocalizar;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.TextBox edtLinha2;
        private System.Windows.Forms.TextBox edtLinha1;
        private System.Windows.Forms.Label lblDevice;
        private System.Windows.Forms.ComboBox comboDevice;
        private System.Windows.Forms.PictureBox picImage;
    }
}
