/*
 * Lets the user pick a folder and start an update of the one Equipamento passed to the
 * constructor. btnLocal_Click writes the chosen folder into edtCaminho, and btnAtualizar_Click
 * passes that text to Equipamento.AtualizarEquipamento. A zero result sets a success message in
 * lblStatus. Any other result goes to ExibeMensagemErro, which turns the code into a message box,
 * and then sets a failure message. Exceptions are shown in a message box instead.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Brarerix.Comunicador;

namespace Teste_Comunicador
{
	/// <summary>
	/// Summary description for FValidarAtualizacao.
	/// </summary>
	public class FValidarAtualizacao : System.Windows.Forms.Form
	{
		/// <summary>
		/// Supplied by the caller and kept for the form's lifetime; Dispose does not dispose it, so
		/// the caller keeps ownership.
		/// </summary>
		Equipamento equipamento;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.MaskedTextBox edtCaminho;
		private System.Windows.Forms.Button btnAtualizar;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button btnLocal;
		private System.Windows.Forms.Label lblStatus;
		private System.Windows.Forms.FolderBrowserDialog fdgPasta;

		/// <summary>
		/// The device is stored before InitializeComponent runs, so the button handlers can use it
		/// once the form is shown.
		/// </summary>
		public FValidarAtualizacao( Equipamento equipamento )
		{
			this.equipamento = equipamento;

			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		private void btnAtualizar_Click(object sender, System.EventArgs e)
		{
			// Cleared first, so a thrown exception leaves the label empty rather than showing the
			// previous attempt's result.
			lblStatus.Text = "";
			try
			{
				// The path is whatever edtCaminho holds: a folder chosen through btnLocal, the
				// designer default "c:\", or text the user typed. This form does not check it
				// before the call.
				int Retorna = equipamento.AtualizarEquipamento( edtCaminho.Text, true );
				// Zero is the only result treated as success; every non-zero code, including
				// SEM_ATUALIZACAO_EQUIPAMENTO, reaches the failure branch.
				if( Retorna != 0 )
				{
					ExibeMensagemErro( Retorna );
					lblStatus.Text = "Falha na atualização";
				}
				else
				{
					lblStatus.Text = "Atualizado com sucesso!!!";
				}
			}
			catch(Exception exc)
			{
				// Only the exception text is shown, with no title or icon, and lblStatus stays
				// blank.
				MessageBox.Show( exc.Message );
			}
		}

		/// <summary>
		/// Shows one modal message box for a RetornoFuncoes code, titled with the form's caption.
		/// The other codes use the Error icon. Asterisk marks these informational ones: not found,
		/// already connected, busy, nothing to collect and no update.
		/// </summary>
		private void ExibeMensagemErro( int codigoErro )
		{
			// Case labels must be constants, so RetornoFuncoes members are compile-time values.
			// Two members with the same value would stop this switch from compiling.
			switch( codigoErro )
			{
				case RetornoFuncoes.ERRO_CONECTAR_EQUIPAMENTO:
					MessageBox.Show("Erro ao conectar no Equipamento.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.ERRO_EQUIPAMENTO_NAOLOCALIZADO:
					MessageBox.Show("Equipamento não localizado.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					break;
				case RetornoFuncoes.ERRO_EQUIPAMENTO_CONECTADO:
					MessageBox.Show("Equipamento já conectado.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					break;
				case RetornoFuncoes.ERRO_EQUIPAMENTO_OCUPADO:
					MessageBox.Show("Equipamento ocupado.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					break;
				case RetornoFuncoes.ERRO_EQUIPAMENTO_COMANDOINVALIDO:
					MessageBox.Show("Comando enviado esta inválido.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.ERRO_EQUIPAMENTO_LAYOUTNAOSUPORTADO:
					MessageBox.Show("Layout do equipamento não suportado pela DLL.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.ERRO_EQUIPAMENTO_VERSAOINCOMPATIVEL:
					MessageBox.Show("Versão do equipamento incopatível com a DLL.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.TIMEOUT:
					MessageBox.Show("Estou o tempo limite de espera do resposta da operação.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.ERRO:
					MessageBox.Show("Ocorreu um erro ao tentar realizar a operação desejada.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.ERRO_EQUIPAMENTO_NAOCONECTADO:
					MessageBox.Show("O equipamento não esta conectado.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.ERRO_EQUIPAMENTO_NAOLOGADO:
					MessageBox.Show("Não foi efetuado o logon no equipamento.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.ERRO_DATAHORA_INVALIDA:
					MessageBox.Show("Data e hora informada esta inválida.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.ERRO_GB_EMEXECUAO:
					MessageBox.Show("O Gerenciador biométrico já esta em execução.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.ERRO_DLL_NAO_INICIALIZADA:
					MessageBox.Show("A DLL não foi inicializada.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.ERRO_INICIALIZADA:
					MessageBox.Show("Erro ao inicializar a DLL.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.ERRO_INICIAR_LOG:
					MessageBox.Show("Erro ao inicializar o LOG.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.ERRO_NS_INVALIDO:
					MessageBox.Show("Número do equipamento inválido.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.ERRO_IP_INVALIDO:
					MessageBox.Show("IP informado esta inválido.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.ERRO_ADICIONAR_EQUIPAMENTO:
					MessageBox.Show("Erro ao adicionar o equipamento.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.ERRO_EQUIPAMENTO_EXISTENTE:
					MessageBox.Show("Equipamento já existente na lista.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.RET_COLETA_NENHUMREGISTRO:
					MessageBox.Show("Nenhum registro a ser coletado/recuperado.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					break;
				case RetornoFuncoes.RET_COLETA_PERIODO_INICIO_INVALIDO:
					MessageBox.Show("Período inicial não informado ou inválido.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.RET_COLETA_PERIODO_FINAL_INVALIDO:
					MessageBox.Show("Período final não informado ou inválido", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.RET_COLETA_ERROARQUIVO:
					MessageBox.Show("Erro no arquivo de coleta.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.ERRO_USR_ARQUIVODIRINEXISTENTE:
					MessageBox.Show("Diretório inexistente.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.ERRO_ARQUIVOINVALIDO:
					MessageBox.Show("Arquivo de atualização inválido.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.ERRO_ATUALIZACAO_EQUIPAMENTO:
					MessageBox.Show("Erro ao atualizar o equipamento.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
				case RetornoFuncoes.SEM_ATUALIZACAO_EQUIPAMENTO:
					MessageBox.Show("Sem atualização para o equipamento.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					break;
				// Any code not listed above, such as a new one from the library, still produces a
				// generic error box rather than no feedback.
				default:
					MessageBox.Show("Ocorreu um erro na operação desejada.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					break;
			}
		}

		/// <summary>
		/// Fills the path box from a folder dialog. The dialog returns only a folder, so that
		/// folder becomes the path given to AtualizarEquipamento.
		/// </summary>
		private void btnLocal_Click(object sender, System.EventArgs e)
		{
			// On Cancel the current text is kept, so the last path or the "c:\" default still
			// applies.
			if( fdgPasta.ShowDialog() == DialogResult.OK )
			{
				edtCaminho.Text = fdgPasta.SelectedPath;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The check covers components being null, which it is unless something assigns it.
			// Managed components are released only on an explicit Dispose, not during
			// finalization.
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			// Always called so the base Form releases its window handle and child controls,
			// whatever disposing is.
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FValidarAtualizacao));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.lblStatus = new System.Windows.Forms.Label();
			this.btnLocal = new System.Windows.Forms.Button();
			this.btnAtualizar = new System.Windows.Forms.Button();
			this.edtCaminho = new System.Windows.Forms.MaskedTextBox();
			this.fdgPasta = new System.Windows.Forms.FolderBrowserDialog();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.lblStatus);
			this.groupBox1.Controls.Add(this.btnLocal);
			this.groupBox1.Controls.Add(this.btnAtualizar);
			this.groupBox1.Controls.Add(this.edtCaminho);
			this.groupBox1.Location = new System.Drawing.Point(12, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(380, 182);
			this.groupBox1.TabIndex = 11;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = " Configuração ";
			// 
			// lblStatus
			// 
			this.lblStatus.AutoSize = true;
			this.lblStatus.Location = new System.Drawing.Point(32, 136);
			this.lblStatus.Name = "lblStatus";
			this.lblStatus.Size = new System.Drawing.Size(0, 13);
			this.lblStatus.TabIndex = 15;
			// 
			// btnLocal
			// 
			this.btnLocal.AutoEllipsis = true;
			this.btnLocal.Location = new System.Drawing.Point(352, 24);
			this.btnLocal.Name = "btnLocal";
			this.btnLocal.Size = new System.Drawing.Size(25, 23);
			this.btnLocal.TabIndex = 14;
			this.btnLocal.Text = "...";
			this.btnLocal.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			this.btnLocal.UseVisualStyleBackColor = true;
			this.btnLocal.Click += new System.EventHandler(this.btnLocal_Click);
			// 
			// btnAtualizar
			// 
			this.btnAtualizar.Location = new System.Drawing.Point(8, 48);
			this.btnAtualizar.Name = "btnAtualizar";
			this.btnAtualizar.Size = new System.Drawing.Size(75, 23);
			this.btnAtualizar.TabIndex = 12;
			this.btnAtualizar.Text = "Atualizar";
			this.btnAtualizar.UseVisualStyleBackColor = true;
			this.btnAtualizar.Click += new System.EventHandler(this.btnAtualizar_Click);
			// 
			// edtCaminho
			// 
			this.edtCaminho.Location = new System.Drawing.Point(6, 23);
			this.edtCaminho.Name = "edtCaminho";
			this.edtCaminho.Size = new System.Drawing.Size(338, 20);
			this.edtCaminho.TabIndex = 11;
			this.edtCaminho.Text = "c:\\";
			// 
			// FValidarAtualizacao
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(397, 225);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FValidarAtualizacao";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Atualização do Equipamento";
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
