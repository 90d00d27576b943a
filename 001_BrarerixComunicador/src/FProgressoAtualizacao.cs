using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Brarerix.Comunicador
{
    /// <summary>
    /// Progress window of a device's long operations: a row per item of ListaAtualizacao with its
    /// status image and message, a progress bar and an info line. The update mode runs the
    /// update when the window opens and stays open with the rows' results; the operation mode
    /// closes itself when the operation ends.
    /// </summary>
    class FProgressoAtualizacao : Form
    {
        private readonly List<ItemAtualizacao> listaAtualizacao = new List<ItemAtualizacao>();
        private ListView lvwItens;
        private ImageList imgStatus;
        private ProgressBar pbProgresso;
        private Label lblInfo;
        private Panel pnlConteudo;
        private Button btnFechar;
        private int retorno;

        internal FProgressoAtualizacao(string titulo, string numSerie)
        {
            InitializeComponent();
            this.Text = string.Format("{0} - Equipamento {1}", titulo.TrimEnd(' ', ':'), numSerie);
        }

        private void InitializeComponent()
        {
            this.lvwItens = new ListView();
            this.imgStatus = new ImageList();
            this.pbProgresso = new ProgressBar();
            this.lblInfo = new Label();
            this.pnlConteudo = new Panel();
            this.btnFechar = new Button();
            this.SuspendLayout();
            // One colour per StatusAtualizacao (Ok, Erro, Pausa, Informacao, SemStatus).
            foreach (Color cor in new[] { Color.Green, Color.Red, Color.Orange, Color.Blue, Color.Gray })
            {
                Bitmap imagem = new Bitmap(16, 16);
                using (Graphics g = Graphics.FromImage(imagem))
                    g.Clear(cor);
                this.imgStatus.Images.Add(imagem);
            }
            this.lvwItens.Location = new Point(12, 12);
            this.lvwItens.Size = new Size(460, 110);
            this.lvwItens.View = View.Details;
            this.lvwItens.SmallImageList = this.imgStatus;
            this.lvwItens.Columns.Add("Item", 130);
            this.lvwItens.Columns.Add("Situação", 320);
            this.lvwItens.FullRowSelect = true;
            this.pnlConteudo.Location = new Point(12, 12);
            this.pnlConteudo.Size = new Size(460, 110);
            this.pnlConteudo.Visible = false;
            this.pbProgresso.Location = new Point(12, 130);
            this.pbProgresso.Size = new Size(460, 18);
            this.lblInfo.Location = new Point(12, 154);
            this.lblInfo.Size = new Size(370, 30);
            this.btnFechar.Location = new Point(397, 154);
            this.btnFechar.Size = new Size(75, 23);
            this.btnFechar.Text = "Fechar";
            this.btnFechar.Enabled = false;
            this.btnFechar.Click += (s, e) => this.Close();
            this.ClientSize = new Size(484, 190);
            this.Controls.Add(this.lvwItens);
            this.Controls.Add(this.pnlConteudo);
            this.Controls.Add(this.pbProgresso);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.btnFechar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
        }

        internal List<ItemAtualizacao> ListaAtualizacao
        {
            get { return listaAtualizacao; }
        }

        /// <summary>Shows the rows as ListaAtualizacao holds them now.</summary>
        internal void AtualizarLista()
        {
            lvwItens.BeginUpdate();
            lvwItens.Items.Clear();
            foreach (ItemAtualizacao item in listaAtualizacao)
            {
                ListViewItem linha = new ListViewItem(item.NomeItem, (int)item.StatusAtualizacao);
                linha.SubItems.Add(item.Mensagem);
                lvwItens.Items.Add(linha);
            }
            lvwItens.EndUpdate();
            Application.DoEvents();
        }

        internal void ConfiguraProgresso(int total)
        {
            pbProgresso.Minimum = 0;
            pbProgresso.Maximum = Math.Max(total, 1);
            pbProgresso.Value = 0;
            Application.DoEvents();
        }

        internal void ConfiguraProgresso(int total, string texto)
        {
            ConfiguraProgresso(total);
            SetInfoAtualizacao(texto);
        }

        internal void SetInfoAtualizacao(int posicao, string texto)
        {
            SetInfoAtualizacao(posicao);
            SetInfoAtualizacao(texto);
        }

        internal string InfoAtualizacao
        {
            get { return lblInfo.Text; }
        }

        internal void SetInfoAtualizacao(string texto)
        {
            lblInfo.Text = texto;
            Application.DoEvents();
        }

        internal void SetInfoAtualizacao(int posicao)
        {
            pbProgresso.Value = Math.Max(pbProgresso.Minimum, Math.Min(posicao, pbProgresso.Maximum));
            Application.DoEvents();
        }

        /// <summary>Moves the bar on by incremento (-1 leaves it) and returns where it stands.</summary>
        internal int SetCurrentPosition(int incremento)
        {
            if (incremento > 0)
                SetInfoAtualizacao(pbProgresso.Value + incremento);
            return pbProgresso.Value;
        }

        internal DialogResult ShowMessageBox(string texto, MessageBoxButtons botoes, MessageBoxIcon icone)
        {
            return MessageBox.Show(this, texto, this.Text, botoes, icone);
        }

        /// <summary>Runs the update when the window opens; returns its result once the window is closed.</summary>
        internal int ShowModoAtualizacaoArquivos(AtualizacaoEquipamento atualizacaoEquipamento)
        {
            AtualizarLista();
            return Executar(f => atualizacaoEquipamento.AtualizarEquipamento(), false);
        }

        /// <summary>Runs an operation with this window showing its progress, then closes it.</summary>
        internal int ShowModoOperacao(Func<FProgressoAtualizacao, int> operacao)
        {
            lvwItens.Visible = false;
            return Executar(operacao, true);
        }

        /// <summary>
        /// Docks the biometric manager with its functions once the window is open (a form shown
        /// before a modal window opens is disabled by it) and loads the reader; returns when closed.
        /// </summary>
        internal void ShowModoManutencaoBiometria(GerenciadorBiometrico gerenciadorBiometrico)
        {
            PrepararModoBiometria();
            Executar(f =>
            {
                gerenciadorBiometrico.ExibirFormularioGB(pnlConteudo, true);
                return gerenciadorBiometrico.CarregarDadosBiometria(true) ? RetornoDefs.RETORNO_OK : RetornoDefs.ERRO;
            }, false);
        }

        /// <summary>Docks the manager without its functions, exports the fingerprints and closes: 0, or 134.</summary>
        internal int ShowModoExportacaoDigitais(GerenciadorBiometrico gerenciadorBiometrico)
        {
            PrepararModoBiometria();
            return Executar(f =>
            {
                gerenciadorBiometrico.ExibirFormularioGB(pnlConteudo, false);
                return gerenciadorBiometrico.CarregarDadosBiometria(true) && gerenciadorBiometrico.ExportarDigitaisCatraca(true)
                    ? RetornoDefs.RETORNO_OK : RetornoDefs.ERRO_GB_EXPORTARDIGITAIS;
            }, true);
        }

        private void PrepararModoBiometria()
        {
            lvwItens.Visible = false;
            pnlConteudo.Size = new Size(460, 256);
            pnlConteudo.Visible = true;
            pbProgresso.Top = 276;
            lblInfo.Top = btnFechar.Top = 300;
            this.ClientSize = new Size(484, 336);
        }

        private int Executar(Func<FProgressoAtualizacao, int> operacao, bool fecharAoTerminar)
        {
            retorno = RetornoDefs.ERRO;
            EventHandler aoExibir = null;
            aoExibir = delegate
            {
                this.Shown -= aoExibir;
                Application.DoEvents();
                try
                {
                    retorno = operacao(this);
                }
                finally
                {
                    btnFechar.Enabled = true;
                    if (fecharAoTerminar)
                        this.Close();
                }
            };
            this.Shown += aoExibir;
            this.ShowDialog();
            return retorno;
        }
    }
}
