/*
 * Main window: a grid lists each card number with how many fingerprint rows it has. The grid is
 * reloaded on load, on the reload button, after the enrolment dialog closes and after a delete.
 * Deleting removes every row for the selected card, using the card number taken from the grid's
 * first column. The recognition form opens modally.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;

namespace GerenciadorDigitais
{
    public partial class frmPrincipal : Form
    {
        #region Atributos
        /// <summary>
        /// Produces one row per card. For example, card 1234 with three stored rows gives (1234,
        /// 3). The delete handler relies on Cartao being column 0.
        /// </summary>
        private String insSQL = "select NumCartao as Cartao, count(*) as Digitais from CadastroDigitais group by NumCartao";
        GerenciadorDigitaisUtil grdUtil = new GerenciadorDigitaisUtil();
        #endregion
        public frmPrincipal()
        {
            InitializeComponent();
        }
        #region Métodos Privados
        private void CarregaBD() {

            OleDbConnection lcConexao = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;" + grdUtil.RetornaStringConexao());
            OleDbCommand lcComando = new OleDbCommand(insSQL, lcConexao);
            try
            {
                lcConexao.Open();
                lcComando.CommandType = CommandType.Text;

                OleDbDataAdapter adaptador = new OleDbDataAdapter(lcComando);
                DataTable dados = new DataTable();
                adaptador.Fill(dados);
                // Each load binds a new DataTable, so the grid shows the current database state
                // rather than appending rows.
                gdvDigitais.DataSource = dados;
            }
            catch (OleDbException erro)
            {
                // Only OLE DB errors are caught, and the grid keeps its previous contents.
                MessageBox.Show(String.Format("Error: {0}", erro.Errors[0].Message));
            }
            finally
            {
                lcConexao.Close();
            }
        }
        #endregion
        #region Eventos

        private void btnCarregar_Click(object sender, EventArgs e)
        {
            CarregaBD();
        }
        private void btnCadastrar_Click(object sender, EventArgs e)
        {
            FCadastroDigital fCadastroDigital = new FCadastroDigital();
            // ShowDialog blocks until enrolment closes, so the reload that follows picks up the
            // new counts.
            fCadastroDigital.ShowDialog();
            fCadastroDigital.Dispose();
            CarregaBD();
        }
        private void btnReconhecimento_Click(object sender, EventArgs e)
        {
            FReconhecimentoDigital fReconhecimentoDigital = new FReconhecimentoDigital();
            fReconhecimentoDigital.ShowDialog();
            fReconhecimentoDigital.Dispose();
        }
        private void frmPrincipal_Load(object sender, EventArgs e)
        {
            CarregaBD();
        }
        private void btnExcluir_Click(object sender, EventArgs e)
        {
            // The finally block re-enables the button on every path, including the early returns
            // for no selection and a declined confirmation.
            btnExcluir.Enabled = false;
            try
            {
                //Pega o Código do Cartão do usuário
                //Caso ele tenha sido selecionado
                if (gdvDigitais.CurrentRow == null || gdvDigitais.CurrentRow.Index < 0)
                {
                    MessageBox.Show("Selecione a linha que deseja excluir.",
                        this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                //Mostrar mensagem perguntado se deseja excluir
                if (MessageBox.Show("Deseja excluir a linha selecionada?.", this.Text,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.No)
                    return;
              
                // Column 0 is the Cartao alias from insSQL, so this is the card number, and every
                // fingerprint row for that card is deleted.
                object numCartao = gdvDigitais[0, gdvDigitais.CurrentRow.Index].Value;
                OleDbConnection lcConexao = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;" + grdUtil.RetornaStringConexao());
                // OLE DB binds ? placeholders by position, so the parameter name passed to
                // AddWithValue is not what links the value.
                OleDbCommand lcComando = new OleDbCommand("delete from CadastroDigitais where NumCartao = ?", lcConexao);
                lcComando.Parameters.AddWithValue("?", numCartao);
                try
                {
                    lcConexao.Open();
                    try
                    {
                        lcComando.CommandType = CommandType.Text;
                        lcComando.ExecuteNonQuery();
                    }
                    finally
                    {
                        // The connection is closed even if the delete throws. The reload below
                        // runs only when the delete succeeded.
                        lcConexao.Close();
                    }
                    // CarregaBD opens its own connection, so this one is already closed when it
                    // runs.
                    CarregaBD();
                }
                catch (OleDbException erro)
                {
                    MessageBox.Show(String.Format("Error: {0}", erro.Errors[0].Message));
                }

            }
            finally
            {
                btnExcluir.Enabled = true;
            }
        }
        #endregion
    }
}
