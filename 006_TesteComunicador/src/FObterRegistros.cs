/*
 * Collects or recovers records from the device passed to the constructor and shows the result as a
 * message box. The two radio buttons turn the date filter group on or off, and the "..." button
 * fills the path box from a folder picker. The Coletar button calls either ColetarRegistros or
 * RecuperarRegistros on the stored device, depending on which radio button is checked. A result of
 * 0 is shown as success; any other code goes to ExibeMensagemErro, which maps it to a message.
 */
using System;
using System.Windows.Forms;
using System.Net.Sockets;

namespace Teste_Comunicador
{
    public partial class FObterRegistros : Form
    {
        /// <summary>
        /// The only state the handlers share. Each collect or recover request goes through this
        /// object, and the form never replaces it.
        /// </summary>
        private Brarerix.Comunicador.Equipamento equipamento;

        public FObterRegistros(Brarerix.Comunicador.Equipamento equipamento)
        {
            // The constructor stores the device without checking it for null, so a null argument
            // only fails when Coletar is clicked.
            this.equipamento = equipamento;
            InitializeComponent();
        }

        private void rdbColetaParcial_CheckedChanged(object sender, EventArgs e)
        {
            // Switching radio buttons raises CheckedChanged on both of them, so both handlers read
            // the final state of rdbRecuperacao. Picking Coleta Parcial therefore disables the
            // date filter. Until either radio button is clicked, the group keeps its default
            // enabled state.
            gpbFiltro.Enabled = rdbRecuperacao.Checked;
        }

        private void rdbRecuperacao_CheckedChanged(object sender, EventArgs e)
        {
            // Uses the same expression as the partial-collection handler, so whichever event fires
            // last leaves the filter matching the recovery option.
            gpbFiltro.Enabled = rdbRecuperacao.Checked;
        }

        private void btnFechar_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnLocal_Click(object sender, EventArgs e)
        {
            // Only OK overwrites the path. If the dialog is cancelled, the box keeps whatever it
            // held before, such as its initial "c:\".
            if (fdgPasta.ShowDialog() == DialogResult.OK)
            {
                edtCaminho.Text = fdgPasta.SelectedPath;
            }
        }

        /// <summary>
        /// Turns a nonzero code from the device into a message, using the form's title as the
        /// caption. Codes that report a state rather than a failure, like "already connected" or
        /// "busy", get an Information icon; the others get an Error icon.
        /// </summary>
        private void ExibeMensagemErro(int codigoErro)
        {
            switch (codigoErro)
            {
                case RetornoFuncoes.ERRO_CONECTAR_EQUIPAMENTO:
                    MessageBox.Show("Erro ao conectar no Equipamento.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.ERRO_EQUIPAMENTO_NAOLOCALIZADO:
                    MessageBox.Show("Equipamento não localizado.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
                case RetornoFuncoes.ERRO_EQUIPAMENTO_CONECTADO:
                    MessageBox.Show("Equipamento já conectado.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
                case RetornoFuncoes.ERRO_EQUIPAMENTO_OCUPADO:
                    MessageBox.Show("Equipamento ocupado.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
                case RetornoFuncoes.ERRO_EQUIPAMENTO_COMANDOINVALIDO:
                    MessageBox.Show("Comando enviado esta inválido.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.ERRO_EQUIPAMENTO_LAYOUTNAOSUPORTADO:
                    MessageBox.Show("Layout do equipamento não suportado pela DLL.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.ERRO_EQUIPAMENTO_VERSAOINCOMPATIVEL:
                    MessageBox.Show("Versão do equipamento incopatível com a DLL.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.TIMEOUT:
                    MessageBox.Show("Estou o tempo limite de espera do resposta da operação.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.ERRO:
                    MessageBox.Show("Ocorreu um erro ao tentar realizar a operação desejada.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.ERRO_EQUIPAMENTO_NAOCONECTADO:
                    MessageBox.Show("O equipamento não esta conectado.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.ERRO_EQUIPAMENTO_NAOLOGADO:
                    MessageBox.Show("Não foi efetuado o logon no equipamento.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.ERRO_DATAHORA_INVALIDA:
                    MessageBox.Show("Data e hora informada esta inválida.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.ERRO_GB_EMEXECUAO:
                    MessageBox.Show("O Gerenciador biométrico já esta em execução.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.ERRO_DLL_NAO_INICIALIZADA:
                    MessageBox.Show("A DLL não foi inicializada.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.ERRO_INICIALIZADA:
                    MessageBox.Show("Erro ao inicializar a DLL.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.ERRO_INICIAR_LOG:
                    MessageBox.Show("Erro ao inicializar o LOG.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.ERRO_NS_INVALIDO:
                    MessageBox.Show("Número do equipamento inválido.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.ERRO_IP_INVALIDO:
                    MessageBox.Show("IP informado esta inválido.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.ERRO_ADICIONAR_EQUIPAMENTO:
                    MessageBox.Show("Erro ao adicionar o equipamento.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.ERRO_EQUIPAMENTO_EXISTENTE:
                    MessageBox.Show("Equipamento já existente na lista.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                // An empty result comes back as a nonzero code, so it lands here. It is shown as
                // information rather than as an error.
                case RetornoFuncoes.RET_COLETA_NENHUMREGISTRO:
                    MessageBox.Show("Nenhum registro a ser coletado/recuperado.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
                case RetornoFuncoes.RET_COLETA_PERIODO_INICIO_INVALIDO:
                    MessageBox.Show("Período inicial não informado ou inválido.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.RET_COLETA_PERIODO_FINAL_INVALIDO:
                    MessageBox.Show("Período final não informado ou inválido",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.RET_COLETA_ERROARQUIVO:
                    MessageBox.Show("Erro no arquivo de coleta.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                // Any code without a matching RetornoFuncoes constant, including ones added later,
                // gets this generic message instead of being ignored.
                default:
                    MessageBox.Show("Ocorreu um erro na operação desejada.",
                        Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
            }
        }

        private void btnColetar_Click(object sender, EventArgs e)
        {
            int retorno;

            // The form starts with neither radio button checked. In that state this test is false,
            // so clicking Coletar runs the recovery branch with whatever dates the pickers hold.
            if (rdbColetaParcial.Checked)
            {
                // The path and file name are passed exactly as typed, including an empty name. The
                // form's note tells users to leave the name blank to get an automatic one. The
                // final argument is fixed to true.
                retorno = equipamento.ColetarRegistros(edtCaminho.Text, edtNomeArquivo.Text, true);
            }
            else
            {
                // Only the calendar date of each picker is sent, as separate year, month and day
                // values. For example, 18 Nov 2011 becomes 2011, 11, 18, and the time part is
                // dropped. This form does not check that the start date comes before the end date.
                retorno = equipamento.RecuperarRegistros(
                    edtCaminho.Text, edtNomeArquivo.Text,
                    dtInicial.Value.Year, dtInicial.Value.Month, dtInicial.Value.Day,
                    dtFinal.Value.Year, dtFinal.Value.Month, dtFinal.Value.Day, true);
            }

            // Only 0 counts as success. Every other value, positive or negative, is shown through
            // ExibeMensagemErro.
            if (retorno == 0)
            {
                MessageBox.Show("Registros coletados/recuperados com sucesso.",
                            Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                ExibeMensagemErro(retorno);
            }
        }
    }
}
