/*
 * Enrolment window: takes a card number, captures a finger through the scanner SDK and stores its
 * text-encoded FIR with the card number in CadastroDigitais. Each capture adds one row, so a card
 * may get several fingers.
 */
using System;
using System.Data.OleDb;
using System.Drawing;
using System.Windows.Forms;
using UNIONCOMM.SDK.UCBioBSP;

namespace GerenciadorDigitais
{
    /// <summary>
    /// Keeps one scanner SDK instance for the life of the window and opens the device only around
    /// each capture.
    /// </summary>
    public class FCadastroDigital : Form
    {
        /// <summary>
        /// Supplies the data-source part of the OLE DB connection string; CadastrarDigital puts the
        /// Jet provider in front of it.
        /// </summary>
        GerenciadorDigitaisUtil grdUtil = new GerenciadorDigitaisUtil();
        UCBioAPI m_UCBioAPI = new UCBioAPI();
        private Label lblCartao;
        private TextBox edtNumCartao;
        private Button btnCapturar;
        private Button btnFechar;
        private Label lblStatus;

        public FCadastroDigital()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lblCartao = new Label();
            this.edtNumCartao = new TextBox();
            this.btnCapturar = new Button();
            this.btnFechar = new Button();
            this.lblStatus = new Label();
            this.SuspendLayout();
            this.lblCartao.AutoSize = true;
            this.lblCartao.Location = new Point(12, 15);
            this.lblCartao.Text = "Número do cartão:";
            this.edtNumCartao.Location = new Point(120, 12);
            this.edtNumCartao.Size = new Size(150, 20);
            this.edtNumCartao.MaxLength = 9;
            this.btnCapturar.Location = new Point(12, 44);
            this.btnCapturar.Size = new Size(125, 23);
            this.btnCapturar.Text = "Capturar digital";
            this.btnCapturar.Click += new EventHandler(this.btnCapturar_Click);
            this.btnFechar.Location = new Point(145, 44);
            this.btnFechar.Size = new Size(125, 23);
            this.btnFechar.Text = "Fechar";
            this.btnFechar.Click += new EventHandler(this.btnFechar_Click);
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new Point(12, 78);
            this.lblStatus.Text = "Informe o cartão e coloque o dedo no sensor.";
            this.ClientSize = new Size(284, 100);
            this.Controls.Add(this.lblCartao);
            this.Controls.Add(this.edtNumCartao);
            this.Controls.Add(this.btnCapturar);
            this.Controls.Add(this.btnFechar);
            this.Controls.Add(this.lblStatus);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Cadastro de digitais";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Captures a finger for the card typed in and stores it; returns false, after a message,
        /// when the card number is not a number, the capture fails or the database refuses it.
        /// </summary>
        private bool CadastrarDigital()
        {
            int numCartao;
            // NumberStyles.None admits only digits, so signs, inner spaces and separators are
            // refused. With the box limited to 9 characters, the largest value, 999999999, still
            // fits an int.
            if (!int.TryParse(edtNumCartao.Text.Trim(), System.Globalization.NumberStyles.None, null, out numCartao))
            {
                MessageBox.Show("Informe o número do cartão (somente dígitos).", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            lblStatus.Text = "Coloque o dedo no sensor...";
            // Repaints the status text before the capture call, which holds the UI thread while it
            // waits for the finger.
            Application.DoEvents();

            UCBioAPI.Type.HFIR hFIR;
            UCBioAPI.Type.FIR_TEXTENCODE textFIR;
            UCBioAPI.Type.WINDOW_OPTION winOption = new UCBioAPI.Type.WINDOW_OPTION();
            // The SDK's own capture window is hidden, so this form's status label is the only
            // prompt.
            winOption.WindowStyle = (uint)UCBioAPI.Type.WINDOW_STYLE.INVISIBLE;
            m_UCBioAPI.OpenDevice(0xFF);
            uint ret = m_UCBioAPI.Capture(out hFIR, -1, winOption);
            m_UCBioAPI.CloseDevice(0xFF);
            // The text encoding runs only after a successful capture; ret then carries the code of
            // whichever step failed, and the message shows it.
            if (ret == (uint)UCBioAPI.Error.NONE)
                ret = m_UCBioAPI.GetTextFIRFromHandle(hFIR, out textFIR, true);
            else
                textFIR = null;
            if (ret != (uint)UCBioAPI.Error.NONE)
            {
                lblStatus.Text = "Falha na captura.";
                MessageBox.Show(string.Format("Não foi possível capturar a digital (erro {0}).", ret), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            OleDbConnection lcConexao = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;" + grdUtil.RetornaStringConexao());
            OleDbCommand lcComando = new OleDbCommand("insert into CadastroDigitais (Digital, NumCartao) values (?, ?)", lcConexao);
            // OLE DB parameters are positional, so these must follow the column order of the
            // insert; the "?" names play no part.
            lcComando.Parameters.AddWithValue("?", textFIR.TextFIR);
            lcComando.Parameters.AddWithValue("?", numCartao);
            try
            {
                lcConexao.Open();
                // The inner finally closes the connection even when the insert throws; only an
                // OleDbException is then caught and shown.
                try
                {
                    lcComando.ExecuteNonQuery();
                }
                finally
                {
                    lcConexao.Close();
                }
            }
            catch (OleDbException erro)
            {
                MessageBox.Show(String.Format("Error: {0}", erro.Errors[0].Message));
                return false;
            }

            lblStatus.Text = string.Format("Digital do cartão {0} cadastrada.", numCartao);
            return true;
        }

        private void btnCapturar_Click(object sender, EventArgs e)
        {
            // Disabled during the capture, because DoEvents in CadastrarDigital could otherwise
            // run a second click and start a nested capture.
            btnCapturar.Enabled = false;
            try
            {
                CadastrarDigital();
            }
            finally
            {
                btnCapturar.Enabled = true;
            }
        }

        private void btnFechar_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
