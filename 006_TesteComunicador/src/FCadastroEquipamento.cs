/*
 * Keeps the Comunicador that Executar hands in and shows the form modally, so every button works
 * through that one component and none can run before com is set. Localizar turns the text from
 * LocalizarEquipamentos into rows, each carrying an EquipamentoItem in its Tag, and the selection
 * handler copies a chosen row back into the number, IP and port fields. Adicionar checks only the
 * port itself and leaves number and IP to AdicionarEquipamento, whose error codes
 * ExibeMensagemErro turns into message boxes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Brarerix.Comunicador;

namespace Teste_Comunicador
{
    /// <summary>
    /// Adds devices to the component's list: "Localizar" lists the turnstiles found on the network,
    /// a row fills the fields, and "Adicionar" adds the number, IP and port typed or chosen.
    /// </summary>
    public class FCadastroEquipamento : Form
    {
        /// <summary>
        /// Set by Executar before ShowDialog; every handler that talks to the device reads it.
        /// </summary>
        private Comunicador com;
        private ListView lvwEquipamentos;
        private Button btnLocalizar;
        private Label lblNumero;
        private TextBox edtNumero;
        private Label lblIp;
        private TextBox edtIp;
        private Label lblPorta;
        private TextBox edtPorta;
        private Button btnAdicionar;
        private Button btnFechar;
        private Label lblStatus;

        public FCadastroEquipamento()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.lvwEquipamentos = new ListView();
            this.btnLocalizar = new Button();
            this.lblNumero = new Label();
            this.edtNumero = new TextBox();
            this.lblIp = new Label();
            this.edtIp = new TextBox();
            this.lblPorta = new Label();
            this.edtPorta = new TextBox();
            this.btnAdicionar = new Button();
            this.btnFechar = new Button();
            this.lblStatus = new Label();
            this.SuspendLayout();
            this.lvwEquipamentos.Location = new Point(12, 12);
            this.lvwEquipamentos.Size = new Size(420, 130);
            this.lvwEquipamentos.View = View.Details;
            this.lvwEquipamentos.FullRowSelect = true;
            this.lvwEquipamentos.MultiSelect = false;
            this.lvwEquipamentos.HideSelection = false;
            this.lvwEquipamentos.Columns.Add("Número", 70);
            this.lvwEquipamentos.Columns.Add("IP", 100);
            this.lvwEquipamentos.Columns.Add("Porta", 50);
            this.lvwEquipamentos.Columns.Add("Conexão", 70);
            this.lvwEquipamentos.Columns.Add("IP", 100);
            this.lvwEquipamentos.SelectedIndexChanged += new EventHandler(this.lvwEquipamentos_SelectedIndexChanged);
            this.btnLocalizar.Location = new Point(440, 12);
            this.btnLocalizar.Size = new Size(85, 23);
            this.btnLocalizar.Text = "Localizar";
            this.btnLocalizar.Click += new EventHandler(this.btnLocalizar_Click);
            this.lblNumero.AutoSize = true;
            this.lblNumero.Location = new Point(12, 153);
            this.lblNumero.Text = "Número:";
            this.edtNumero.Location = new Point(65, 150);
            this.edtNumero.Size = new Size(50, 20);
            this.edtNumero.MaxLength = 4;
            this.lblIp.AutoSize = true;
            this.lblIp.Location = new Point(125, 153);
            this.lblIp.Text = "IP:";
            this.edtIp.Location = new Point(150, 150);
            this.edtIp.Size = new Size(110, 20);
            this.lblPorta.AutoSize = true;
            this.lblPorta.Location = new Point(270, 153);
            this.lblPorta.Text = "Porta:";
            this.edtPorta.Location = new Point(310, 150);
            this.edtPorta.Size = new Size(50, 20);
            this.edtPorta.Text = "3001";
            this.btnAdicionar.Location = new Point(440, 148);
            this.btnAdicionar.Size = new Size(85, 23);
            this.btnAdicionar.Text = "Adicionar";
            this.btnAdicionar.Click += new EventHandler(this.btnAdicionar_Click);
            this.btnFechar.Location = new Point(440, 180);
            this.btnFechar.Size = new Size(85, 23);
            this.btnFechar.Text = "Fechar";
            this.btnFechar.Click += new EventHandler(this.btnFechar_Click);
            this.lblStatus.Location = new Point(12, 185);
            this.lblStatus.Size = new Size(420, 18);
            this.ClientSize = new Size(537, 212);
            this.Controls.AddRange(new Control[] { this.lvwEquipamentos, this.btnLocalizar, this.lblNumero, this.edtNumero, this.lblIp, this.edtIp, this.lblPorta, this.edtPorta, this.btnAdicionar, this.btnFechar, this.lblStatus });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Cadastro de equipamentos";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>Shows the window for the component's list until the user closes it.</summary>
        public void Executar(Comunicador com)
        {
            this.com = com;
            this.ShowDialog();
        }

        /// <summary>Lists the devices LocalizarEquipamentos finds, one EquipamentoItem per row.</summary>
        private void Localizar()
        {
            string lista;
            lblStatus.Text = "Localizando equipamentos...";
            // Lets the status text paint before LocalizarEquipamentos, which runs on the UI
            // thread, holds it until the search returns.
            Application.DoEvents();
            int ret = com.LocalizarEquipamentos(out lista);

            // Rows are rebuilt from lista whatever ret says; errors are reported only after the
            // count is shown.
            lvwEquipamentos.Items.Clear();
            // Each CRLF line must hold at least five ';' fields, in the order number, IP, port,
            // connection, IP status; blank lines are dropped by RemoveEmptyEntries.
            foreach (string linha in lista.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] campos = linha.Split(';');
                EquipamentoItem item = new EquipamentoItem();
                item.NumEquipamento = campos[0];
                item.Ip = campos[1];
                item.Porta = campos[2];
                item.Conexao = campos[3];
                item.StatusIP = campos[4];
                ListViewItem linhaLista = new ListViewItem(new[] { item.NumEquipamento, item.Ip, item.Porta, item.Conexao, item.StatusIP });
                // Keeping the item in Tag lets the selection handler fill the fields without
                // parsing the row text again.
                linhaLista.Tag = item;
                lvwEquipamentos.Items.Add(linhaLista);
            }
            lblStatus.Text = string.Format("{0} equipamento(s) localizado(s).", lvwEquipamentos.Items.Count);

            // A duplicate number gets a warning, not an error, and the rows found stay listed.
            if (ret == RetornoFuncoes.ERRO_EQUIPAMENTO_DUPLICADO)
                MessageBox.Show("ERRO!!! Existe mais de um equipamento com o mesmo número na rede.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else if (ret != RetornoFuncoes.RETORNO_OK)
                ExibeMensagemErro(ret);
        }

        /// <summary>Adds the device in the fields; true when the component accepted it.</summary>
        private bool Adicionar()
        {
            short porta;
            // short.TryParse takes -32768 to 32767 and the test drops zero and negatives, so ports
            // 1 to 32767 pass; "3001" is accepted, "40000" fails to parse.
            if (!short.TryParse(edtPorta.Text.Trim(), out porta) || porta <= 0)
            {
                MessageBox.Show("Porta inválida.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            int indice;
            // Number and IP go through only trimmed; any rejection comes back as ret and is shown
            // by ExibeMensagemErro.
            int ret = com.ListaEquipamentos.AdicionarEquipamento(edtNumero.Text.Trim(), edtIp.Text.Trim(), porta, out indice);
            if (ret != RetornoFuncoes.RETORNO_OK)
            {
                ExibeMensagemErro(ret);
                return false;
            }
            lblStatus.Text = string.Format("Equipamento {0} adicionado.", edtNumero.Text.Trim());
            return true;
        }

        private void ExibeMensagemErro(int codigoErro)
        {
            switch (codigoErro)
            {
                case RetornoFuncoes.ERRO_NS_INVALIDO:
                    MessageBox.Show("Número do equipamento inválido.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.ERRO_IP_INVALIDO:
                    MessageBox.Show("Endereço IP inválido.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.ERRO_EQUIPAMENTO_EXISTENTE:
                    MessageBox.Show("Equipamento já existente na lista.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.ERRO_LISTAR_EQUIPAMENTOS:
                    MessageBox.Show("Erro ao localizar os equipamentos.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.ERRO_DLL_NAO_INICIALIZADA:
                    MessageBox.Show("A DLL não foi inicializada.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                // Codes not named above get this adding message even when Localizar passed them.
                default:
                    MessageBox.Show("Erro ao adicionar o equipamento.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
            }
        }

        private void lvwEquipamentos_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndexChanged also fires when the selection goes away, as when Localizar
            // clears the items, so an empty selection must be skipped.
            if (lvwEquipamentos.SelectedItems.Count == 0)
                return;
            EquipamentoItem item = (EquipamentoItem)lvwEquipamentos.SelectedItems[0].Tag;
            edtNumero.Text = item.NumEquipamento;
            edtIp.Text = item.Ip;
            edtPorta.Text = item.Porta;
        }

        private void btnLocalizar_Click(object sender, EventArgs e)
        {
            // Disabling the button keeps DoEvents in Localizar from starting a second search, and
            // finally turns it back on even if Localizar throws.
            btnLocalizar.Enabled = false;
            try
            {
                Localizar();
            }
            finally
            {
                btnLocalizar.Enabled = true;
            }
        }

        private void btnAdicionar_Click(object sender, EventArgs e)
        {
            Adicionar();
        }

        private void btnFechar_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
