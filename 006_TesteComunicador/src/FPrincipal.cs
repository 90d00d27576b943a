/*
 * Drives a single Comunicador instance from a Windows form. The constructor builds the
 * communicator, subscribes handlers for its exception, disconnect, access-request and
 * access-status events, and initializes it, which also writes back the path kept in dirAtual.
 * Devices appear in a virtual ListView: its size comes from
 * ListaEquipamentos.QuantidadeEquipamentos, and each row is built on demand from the entry at the
 * same index. Buttons and menu items act on the focused row's index into ListaEquipamentos and
 * turn nonzero return codes into message boxes. The event handlers write to the log text box
 * through BeginInvoke or Invoke. Access requests are answered from the current combo, check box
 * and text box values, optionally combined with remote fingerprint recognition.
 */
using Brarerix.Comunicador;
using System;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace Teste_Comunicador
{
    public partial class FPrincipal : Form
    {
        // variáveis para controlar os dados de conexão.
        private Comunicador com;
        /// <summary>
        /// Path that com.Inicializar writes back through its ref parameter. lblAbrirLog_Click opens
        /// this path, and cbkRRD_CheckedChanged takes its directory to locate the fingerprint
        /// database.
        /// </summary>
        private string dirAtual;
        /// <summary>
        /// Created in cbkRRD_CheckedChanged each time the box becomes checked.
        /// TratarSolicitacaoAcesso reads it only while cbkRRD is checked.
        /// </summary>
        private ReconhecimentoRemoto reconhecimentoRemoto;
        /// <summary>
        /// Position of the selected entry in cmbAcaoAcesso, kept in a field so the access handlers
        /// read a plain int instead of the combo. The default of 3 is the position of "Liberar
        /// E/S", the combo's initial text. The index itself is sent to the device as the action
        /// code.
        /// </summary>
        private int indiceCmbAcesso = 3;

        /// <summary>
        /// Signature of ExibeTexto, used to queue log lines onto the log box's thread with
        /// BeginInvoke.
        /// </summary>
        private delegate void ExibeTextoDelegate(string texto);

        public FPrincipal()
        {
            // Must run first, because InicializaComunicador sets lvwComunicador.VirtualListSize
            // and that control is created here.
            InitializeComponent();
            // Creates the communicator before any click handler can touch com.
            InicializaComunicador();
            // Setting SelectedIndex raises SelectedIndexChanged, so indiceCmbAcesso is also
            // written, with the same value 3.
            cmbAcaoAcesso.SelectedIndex = 3;
        }

        #region Eventos do comunicador
        /// <summary>
        /// Subscribes before calling Inicializar, so events raised during or right after
        /// initialization already have handlers.
        /// </summary>
        private void InicializaComunicador()
        {
            // instanciando o comunicador
            com = new Comunicador();
            // atribuindo os métodos para os eventos.
            com.OnExcecao += new ExcecaoDelegate(MostraExcecao);
            // Desconecta may start automatic reconnection, depending on ckbReconectar.
            com.OnDesconecta += new DesconectaDelegate(Desconecta);
            // Each access request must be answered with ResponderSolicitacaoAcesso, which happens
            // in TratarSolicitacaoAcesso.
            com.OnSolicitarAcesso += new SolicitarAcessoDelegate(TratarSolicitacaoAcesso);
            com.OnStatusAcesso += new StatusAcessoDelegate(TratarStatusAcesso);
            // Cleared before it is passed by ref, so a failed initialization that does not assign
            // it leaves an empty path instead of null.
            dirAtual = "";
            int ret;

            //inicializando o comunicador
            ret = com.Inicializar(ref dirAtual);
            // A failed initialization only shows a message and execution continues, so the list
            // size below is still read from ListaEquipamentos.
            if (ret != RetornoFuncoes.RETORNO_OK)
            {
                ExibeMensagemErro(ret);
            }
            //atribuindo a quantidade de equipamentos encontrados na lista para a listview.
            lvwComunicador.VirtualListSize = com.ListaEquipamentos.QuantidadeEquipamentos;
        }

        /// <summary>
        /// Receives communicator exceptions as a class name and a message, and shows them both in
        /// the status strip and in the log.
        /// </summary>
        private void MostraExcecao(string nomeClasse, string mensagem)
        {
            // Assigned directly, while the log line below goes through BeginInvoke. The log text
            // reuses this status strip text.
            stripErro.Text = nomeClasse + ": " + mensagem;
            mmDadosRecebidos.BeginInvoke(
                new ExibeTextoDelegate(ExibeTexto),
                string.Format("Ocorreu uma exceção no comunicador:" + stripErro.Text));
        }

        /// <summary>
        /// Evento recebido do comunicador
        /// </summary>
        /// <param name="numeroEquipamento">Número do equipamento que sinalizou a desconexão.</param>
        /// <param name="indiceEquipamento">Índice do equipamento, para ser usado na DLL.</param>
        private void Desconecta(string numeroEquipamento, int indiceEquipamento)
        {
            // Logs the drop, then repaints the list synchronously through Invoke so the row shows
            // its new status before any reconnection starts.
            string contMsg = string.Format("<< {0}: Conexão encerrada pelo equipamento.", numeroEquipamento);
            mmDadosRecebidos.BeginInvoke(
                new ExibeTextoDelegate(ExibeTexto), new object[] { contMsg });
            this.lvwComunicador.Invoke(new AtualizaListaDelegate(AtualizaLista), (object[])null);
            // With the box checked, the handler makes up to three connection attempts. Each
            // attempt waits 2.5 s first, so a device that never answers keeps this handler busy
            // for at least 7.5 s.
            if (ckbReconectar.Checked)
            {
                contMsg = string.Format("<< {0}: Realizando reconexão...", numeroEquipamento);
                mmDadosRecebidos.BeginInvoke(
                    new ExibeTextoDelegate(ExibeTexto), new object[] { contMsg });
                //Realiza 3 tentativas de reconexão
                for (int contReconect = 0; contReconect < 3; contReconect++)
                {
                    // Built before the pause but logged after it, so the "Tentativa n/3" line
                    // appears just before its connection attempt.
                    contMsg = string.Format("<< {0}: Tentativa {1}/3.", numeroEquipamento, contReconect + 1);                  
                    //é necessário esperar um pouco para reconnectar com o equipamento.
                    Thread.Sleep(2500);
                    mmDadosRecebidos.BeginInvoke(
                        new ExibeTextoDelegate(ExibeTexto), new object[] { contMsg });
                    // Reuses the current content of edtSenha as the password. Zero means success,
                    // the same convention Conectar_Click uses.
                    int ret = this.com.ListaEquipamentos[indiceEquipamento].Conectar(edtSenha.Text);
                    if (ret == 0)
                    {
                        // On success the row is repainted and the handler returns, so no further
                        // attempts are made.
                        contMsg = string.Format("<< {0}: Equipamento reconectado.", numeroEquipamento);
                        mmDadosRecebidos.BeginInvoke(
                            new ExibeTextoDelegate(ExibeTexto), new object[] { contMsg });
                        this.lvwComunicador.Invoke(new AtualizaListaDelegate(AtualizaLista), (object[])null);
                        return;
                    }
                    else
                    {
                        // A failure only logs a line; once the third attempt fails the loop ends
                        // and nothing more is tried.
                        contMsg = string.Format("<< {0}: Falha ao reconectar ao equipamento.", numeroEquipamento);
                        mmDadosRecebidos.BeginInvoke(
                            new ExibeTextoDelegate(ExibeTexto), new object[] { contMsg });
                    }
                }
            }
        }
        #endregion

        #region Eventos das telas
        /// <summary>
        /// Atualiza a lista
        /// </summary>
        public void AtualizaLista()
        {
            // In virtual mode, invalidating makes the ListView raise RetrieveVirtualItem again for
            // the visible rows, which picks up status changes. DoEvents then processes the pending
            // paint.
            this.lvwComunicador.Invalidate();
            Application.DoEvents();
        }

        /// <summary>
        /// Translates the device library's numeric return codes into message boxes. Any code not
        /// listed falls through to a generic error.
        /// </summary>
        private void ExibeMensagemErro(int codigoErro)
        {
            // Every error path in the form routes through here. "Already connected" and "busy" use
            // the information icon; all the other cases, including the default, use the error
            // icon.
            switch (codigoErro)
            {
                case RetornoFuncoes.ERRO_CONECTAR_EQUIPAMENTO:
                    MessageBox.Show("Erro ao conectar no Equipamento.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.ERRO_EQUIPAMENTO_NAOLOCALIZADO:
                    MessageBox.Show("Equipamento não localizado.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.ERRO_EQUIPAMENTO_CONECTADO:
                    MessageBox.Show("Equipamento já conectado.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
                case RetornoFuncoes.ERRO_EQUIPAMENTO_OCUPADO:
                    MessageBox.Show("Equipamento ocupado.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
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
                case RetornoFuncoes.ERRO_EQUIPAMENTO_DUPLICADO:
                    MessageBox.Show("ERRO!!! Existe mais de um equipamento com o mesmo número na rede.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                case RetornoFuncoes.ERRO_GB_SEMLEITOR:
                    MessageBox.Show("ERRO!!! Não existe leitor biométrico ativo configurado no  equipamento.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
                default:
                    MessageBox.Show("Ocorreu um erro na operação desejada.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    break;
            }
        }

        /// <summary>
        /// Método responsável por mostrar no TextBox os dados recebidos e enviados para o equipamento.
        /// </summary>
        private void ExibeTexto(string texto)
        {
            // Appends one line ending in CRLF. Moving the caret to the end and scrolling keeps the
            // newest line visible. This must run on the text box's thread, which is why event
            // handlers call it through BeginInvoke.
            mmDadosRecebidos.Text += string.Format("{0}\r\n", texto);
            mmDadosRecebidos.SelectionStart = mmDadosRecebidos.Text.Length;
            mmDadosRecebidos.ScrollToCaret();
        }

        private void lblAbrirLog_Click(object sender, EventArgs e)
        {
            try
            {
                // Process.Start hands the path to the shell, which opens it with its associated
                // program. Any exception, for example an empty path when initialization wrote
                // none, is reported as a file that was not found.
                System.Diagnostics.Process.Start(dirAtual);
            }
            catch (Exception)
            {
                MessageBox.Show("Arquivo não localizado.");
            }

        }
        #endregion

        #region Eventos da lista
        /// <summary>
        /// Called by the virtual ListView for each row it draws. e.ItemIndex is used directly as
        /// the index into ListaEquipamentos, so VirtualListSize must never exceed the device count.
        /// </summary>
        private void lvwComunicador_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            ListViewItem item = new ListViewItem();
            // The row text has two lines: the device number, then the status.
            item.Text = com.ListaEquipamentos[e.ItemIndex].NumeroEquipamento + "\r\n";
            switch (com.ListaEquipamentos[e.ItemIndex].Status)
            {
                case StatusEquipamento.Conectado:
                    // Connected rows show the IP in parentheses and image 0 of imageList1.
                    item.Text += string.Format("Conectado({0})", com.ListaEquipamentos[e.ItemIndex].Ip);
                    item.ImageIndex = 0;
                    break;
                case StatusEquipamento.Desconectado:
                    // Disconnected rows show image 1. A status other than these two gets only the
                    // number line and no image.
                    item.Text += "Desconectado";
                    item.ImageIndex = 1;
                    break;
            }
            // The row must be assigned to e.Item, or the ListView has nothing to draw for that
            // index.
            e.Item = item;
        }

        #endregion

        #region Eventos dos botões do tela de equipamentos
        private void btnAdicionar_Click(object sender, EventArgs e)
        {
            try
            {
                // The registration form receives the communicator itself and can change its device
                // list.
                FCadastroEquipamento tela = new FCadastroEquipamento();
                tela.Executar(com);
            }
            finally
            {
                // atribuindo a quantidade de equipamentos encontrados na lista para a listview.
                lvwComunicador.VirtualListSize = this.com.ListaEquipamentos.QuantidadeEquipamentos;
            }
        }

        private void btnRemover_Click(object sender, EventArgs e)
        {
            // Every device action in this form needs a focused row, because FocusedItem.Index is
            // the ListaEquipamentos index.
            if (this.lvwComunicador.FocusedItem == null)
            {
                MessageBox.Show(
                    "Selecione um item para ser excluído.",
                    this.Text,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            else
            {
                // Removal shifts later devices down by one index. Shrinking VirtualListSize right
                // after keeps the ListView from asking for a row past the new count.
                this.com.ListaEquipamentos.RemoverEquipamento(this.lvwComunicador.FocusedItem.Index);
                this.lvwComunicador.VirtualListSize = this.com.ListaEquipamentos.QuantidadeEquipamentos;
            }
        }

        private void Conectar_Click(object sender, EventArgs e)
        {
            try
            {
                int ret;
                if (lvwComunicador.FocusedItem == null)
                {
                    MessageBox.Show(
                            "Selecione um item para ser conectar.",
                            this.Text,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Information);
                    return;
                }
                //envia solicitação de conexão.
                ExibeTexto(string.Format(">> {0}: Enviando solicitação de conexão.", com.ListaEquipamentos[lvwComunicador.FocusedItem.Index].NumeroEquipamento));
                // Sends the content of edtSenha, which its mask limits to six digit positions.
                // Zero means success, and any other code is shown by ExibeMensagemErro.
                ret = com.ListaEquipamentos[lvwComunicador.FocusedItem.Index].Conectar(edtSenha.Text);
                if (ret != 0)
                {
                    ExibeTexto(string.Format("<< {0}: Conexão não efetuada.", com.ListaEquipamentos[lvwComunicador.FocusedItem.Index].NumeroEquipamento));
                    ExibeMensagemErro(ret);
                    return;
                }
                ExibeTexto(string.Format("<< {0}: Conexão efetuada com sucesso.", com.ListaEquipamentos[lvwComunicador.FocusedItem.Index].NumeroEquipamento));
                // Repaints the list so the focused row switches to the connected text and icon.
                lvwComunicador.Refresh();
                if (ret != 0)
                {
                    ExibeMensagemErro(ret);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Desconectar_Click(object sender, EventArgs e)
        {
            try
            {
                int ret;
                if (lvwComunicador.FocusedItem == null)
                {
                    MessageBox.Show(
                        "Selecione um item para desconectar.",
                        this.Text,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }

                // Zero means success. A nonzero code is shown and the log line is skipped.
                ret = com.ListaEquipamentos[lvwComunicador.FocusedItem.Index].Desconectar();
                if (ret != 0)
                {
                    ExibeMensagemErro(ret);
                }
                else
                {
                    // Força a exibição na tela.
                    lvwComunicador.Refresh();
                    ExibeTexto(string.Format(">> {0}: Conexão encerrada.", com.ListaEquipamentos[lvwComunicador.FocusedItem.Index].NumeroEquipamento));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region Eventos da tela de ferramentas
        /// <summary>
        /// Método responsável por validar se a atualização esta disponível.
        /// </summary>
        private void tsmAtualizacao_Click(object sender, EventArgs e)
        {
            // The update check, the biometric manager, data collection and fingerprint export all
            // follow this pattern. They need a focused row and refuse a device whose Status is
            // Desconectado before doing anything.
            if (this.lvwComunicador.FocusedItem == null)
            {
                MessageBox.Show(
                    "Selecione um item para atualizar.",
                    this.Text,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            else if (com.ListaEquipamentos[lvwComunicador.FocusedItem.Index].Status == StatusEquipamento.Desconectado)
            {
                MessageBox.Show(
                        "O Equipamento deve estar conectado para que a atualização seja testada.",
                        this.Text,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
            }
            else
            {
                // The dialog receives the device entry directly and runs modally, so the main form
                // waits until it closes.
                FValidarAtualizacao tela = new FValidarAtualizacao(com.ListaEquipamentos[lvwComunicador.FocusedItem.Index]);
                tela.ShowDialog();
            }
        }
        #endregion

        #region Liberar acesso
        private void cmbAcaoAcesso_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Keeps the cached index in step with the combo. The value is read later by the access
            // request handler and by the release menu item.
            this.indiceCmbAcesso = this.cmbAcaoAcesso.SelectedIndex;
        }

        private void ckbAtrasarResposta_CheckedChanged(object sender, EventArgs e)
        {
            // The delay field and its label follow the check box; the designer starts both
            // disabled.
            nudTempoAtraso.Enabled = ckbAtrasarResposta.Checked;
            lblSegundos.Enabled = ckbAtrasarResposta.Checked;
        }

        /// <summary>
        /// Maps the peripheral code of an access request to a label for the log. Any unlisted code
        /// becomes "Inválido".
        /// </summary>
        private string RetornaPeriferico(int periferico)
        {
            switch (periferico)
            {
                case ComandoAcoes.ACESSO_PERIFERICO_LEITOR1:
                    return "Cartão (Leitor 1)";
                case ComandoAcoes.ACESSO_PERIFERICO_TECLADO:
                    return "Teclado";
                case ComandoAcoes.ACESSO_PERIFERICO_BIOMETRIA:
                    return "Biometria";
                case ComandoAcoes.ACESSO_PERIFERICO_LEITOR1BIOMETRIA:
                    return "Cartão (Leitor 1)+Biometria";
                case ComandoAcoes.ACESSO_PERIFERICO_TECLADOBIOMETRIA:
                    return "Teclado+Biometria";
                case ComandoAcoes.ACESSO_PERIFERICO_LEITOR2_COFRE:
                    return "Cofre (Leitor 2)";
                case ComandoAcoes.ACESSO_PERIFERICO_LEITOR2_COFREBIOMETRIA:
                    return "Cofre (Leitor 2)+Biometria";
                default:
                    return "Inválido";
            }
        }
        /// <summary>
        /// Maps the requested direction code to a label; unknown codes become "Inválido".
        /// </summary>
        private string RetornaOperacao(int operacao)
        {
            switch (operacao)
            {
                case ComandoAcoes.ACESSO_OPERACAO_AUTOMATICO:
                    return "Automático";
                case ComandoAcoes.ACESSO_OPERACAO_ENTRADA:
                    return "Entrada";
                case ComandoAcoes.ACESSO_OPERACAO_SAIDA:
                    return "Saída";
                default:
                    return "Inválido";
            }
        }

        /// <summary>
        /// Maps the status code sent after an access to a label; unknown codes become "Inválido".
        /// </summary>
        private string RetornaStatus(int status)
        {
            switch (status)
            {
                case ComandoAcoes.ACESSO_STATUS_FALHAVALBIOMETRICA:
                    return "Falha verificação biometria";
                case ComandoAcoes.ACESSO_STATUS_GIROUENTRADA:
                    return "Girou Entrada";
                case ComandoAcoes.ACESSO_STATUS_GIROUSAIDA:
                    return "Girou Saída";
                case ComandoAcoes.ACESSO_STATUS_NAOGIROU:
                    return "Não girou";
                case ComandoAcoes.ACESSO_STATUS_DESISTENCIACESSO:
                    return "Desistiu do acesso/Cancelado";
                default:
                    return "Inválido";
            }
        }
        /// <summary>
        /// Maps the action code sent back to the device to a label for the log; unknown codes
        /// become "Inválido".
        /// </summary>
        private string RetornaAcaoAcesso(int acao)
        {
            switch (acao)
            {
                case ComandoAcoes.ACESSO_ACAO_LIBERARENTRADA:
                    return "Liberado Entrada";
                case ComandoAcoes.ACESSO_ACAO_BLOQUEAR:
                    return "Acesso Bloqueado";
                case ComandoAcoes.ACESSO_ACAO_LIBERARSAIDA:
                    return "Liberado Saída";
                case ComandoAcoes.ACESSO_ACAO_LIBERARENTRADASAIDA:
                    return "Liberado Entrada/Saída";
                default:
                    return "Inválido";
            }
        }
        /// <summary>
        /// Recebe a solicitação de acesso e retorna a resposta para o equipamento
        /// </summary>
        /// <param name="numeroEquipamento">Número do equipamento que sinalizou o acesso.</param>
        /// <param name="indiceEquipamento">Índice do equipamento, para ser usado na DLL.</param>
        /// <param name="numeroCracha">Número digitado pelo usuário</param>
        /// <param name="periferico">O método de entrada escolhido pelo usuário: 1-Cartão; 2-Teclado; 3-Biometria; 4-Cartão + Biometria; 5-Teclado+Biometria</param>
        /// <param name="operacao">Tipo de operação: 0-Automático; 1-Entrada; 2-Saída</param>
        /// <param name="dataHora">Data e Hora do acesso: DD/MM/AAAA HH:MM:SS</param>
        /// <param name="crachaMestre">Número do cartão mestre, caso o acesso tenha sido efetuado.</param>
        private void TratarSolicitacaoAcesso(string numeroEquipamento, int indiceEquipamento, string numeroCracha, int periferico, int operacao, string dataHora, string crachaMestre, byte[] template)
        {
            try
            {
                // Logs the request before answering. A null or empty crachaMestre means a normal
                // access, and the template length shows whether fingerprint data came with the
                // request.
                string contMsg = string.Format("<< {0}: {1} Solicitação de acesso. Crachá: {2} - Periférico: {3} -  Sentido Requisição: {4} - {5}. Template {6}",
                    numeroEquipamento, dataHora, numeroCracha, RetornaPeriferico(periferico), RetornaOperacao(operacao), string.IsNullOrEmpty(crachaMestre) ? "Acesso normal" : "Acesso via mestre: " + crachaMestre, template.Length);
                mmDadosRecebidos.BeginInvoke(new ExibeTextoDelegate(ExibeTexto), new object[] { contMsg });

                #region Atrasar a resposta do equipamento
                // nudTempoAtraso accepts 0 to 50 seconds, so the default of 10 becomes 10000 ms.
                // The reply is held back for that long on the thread that raised the event.
                if (this.ckbAtrasarResposta.Checked)
                {
                    //o tempo está configurado em segundos, como o thread sleep trabalha em ms, multiplicamos o valor por 1000.
                    System.Threading.Thread.Sleep((int)(1000 * this.nudTempoAtraso.Value));
                }
                #endregion

                //recebe os valores para envio
                int acao = this.indiceCmbAcesso;
                // Defaults for the two display lines, which the block rules below may replace.
                string texto1 = edtTexto1.Text;
                string texto2 = edtTexto2.Text;

                // The default block texts apply only when the selected action is block. Each
                // literal is padded to exactly 16 characters, matching the MaxLength of the two
                // text boxes.
                if (this.indiceCmbAcesso == ComandoAcoes.ACESSO_ACAO_BLOQUEAR && cbkMsgPadrao.Checked)
                {
                    texto1 = "     ACESSO     ";
                    texto2 = "   BLOQUEADO    ";
                }

                // Remote recognition runs only while cbkRRD is checked and the request carries a
                // non-empty template. IdentificarTemplate returns zero when it finds a match and
                // writes the user's id to user.
                if (cbkRRD.Checked && template.Length > 0)
                {
                    if(reconhecimentoRemoto.IdentificarTemplate(template, out int user) == 0)
                    {
                        // A match only adds a log line; the action and texts already chosen are
                        // kept.
                        contMsg = string.Format("<<<<<<RRD>>>>>> {0}: {1} Solicitação de acesso. Usuário {2} localizado !!!!", numeroEquipamento, dataHora, user);
                        mmDadosRecebidos.BeginInvoke(new ExibeTextoDelegate(ExibeTexto), new object[] { contMsg });
                    }
                    else
                    {
                        contMsg = string.Format("<<<<<<RRD>>>>>> {0}: {1} Solicitação de acesso. Usuário não localizado !!!!", numeroEquipamento, dataHora);
                        mmDadosRecebidos.BeginInvoke(new ExibeTextoDelegate(ExibeTexto), new object[] { contMsg });
                        // A failed match always overrides the combo selection with block. It also
                        // replaces both display lines with 16-character texts.
                        acao = ComandoAcoes.ACESSO_ACAO_BLOQUEAR;
                        texto1 = "     USUARIO    ";
                        texto2 = " NAO LOCALIZADO ";
                    }
                }

                // The device receives "acao", which the remote recognition may have forced to block,
                // and the log line below prints the same action. The last argument, 5, is passed
                // as a constant.
                com.ListaEquipamentos[indiceEquipamento].ResponderSolicitacaoAcesso(acao, this.ckbExigeBiometria.Checked ? ComandoAcoes.ACESSO_BIOMETRIA_EXIGE : ComandoAcoes.ACESSO_BIOMETRIA_NAOEXIGE, texto1, texto2, 5);

                // Logs the same acao sent to the device, together with the biometrics flag, so the
                // log shows any block forced by remote recognition.
                contMsg = string.Format(">> {0}: Resposta do acesso. Status: {1} - Biometria: {2}",
                    numeroEquipamento,
                    RetornaAcaoAcesso(acao),
                    this.ckbExigeBiometria.Checked ? "Exige " : "Não exige ");
                mmDadosRecebidos.BeginInvoke(new ExibeTextoDelegate(ExibeTexto), new object[] { contMsg });
            }
            catch (Exception ex)
            {
                // Any exception in this handler, including one from the device reply, is shown in
                // a message box and is not passed back to the communicator.
                MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Recebe o status do acesso
        /// </summary>
        /// <param name="numeroEquipamento">Número do equipamento que sinalizou o acesso.</param>
        /// <param name="indiceEquipamento">Índice do equipamento, para ser usado na DLL.</param>
        /// <param name="status">Status do acesso liberado pelo equipamento</param>
        private void TratarStatusAcesso(string numeroEquipamento, int indiceEquipamento, int status)
        {
            // Only logs the status code the device sends after an access; no reply is sent.
            string contMsg = string.Format("<< {0}: Status do acesso: {1}.",
                    numeroEquipamento,
                    RetornaStatus(status));
            mmDadosRecebidos.BeginInvoke(new ExibeTextoDelegate(ExibeTexto), new object[] { contMsg });
        }
        #endregion

        #region Data e Hora
        private void ajustarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (lvwComunicador.FocusedItem == null)
                {
                    MessageBox.Show(
                        "Selecione um item para ajustar a data e a hora.",
                        this.Text,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }

                // DateTime.Now is read once, so every field comes from the same instant.
                DateTime agora = DateTime.Now;
                // Sends day, month, full four-digit year, hour, minute and second as separate
                // integers.
                int ret = com.ListaEquipamentos[lvwComunicador.FocusedItem.Index].AjustarDataHora(agora.Day, agora.Month, agora.Year, agora.Hour, agora.Minute, agora.Second);

                if (ret != 0)
                {
                    ExibeMensagemErro(ret);
                }
                else
                {
                    // Success is reported only when the device returned zero.
                    MessageBox.Show("Data/Hora ajustada com sucesso!");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void obterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                if (lvwComunicador.FocusedItem == null)
                {
                    MessageBox.Show(
                        "Selecione um item para obter a data e a hora.",
                        this.Text,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                    return;
                }
                int dia, mes, ano, hora, minuto, segundo;

                // The device returns the date and time as separate integers.
                int ret = com.ListaEquipamentos[lvwComunicador.FocusedItem.Index].ObterDataHora(out dia, out mes, out ano, out hora, out minuto, out segundo);

                if (ret != 0)
                {
                    ExibeMensagemErro(ret);
                }
                else
                {
                    // The device year is added to 2000, so a returned 24 becomes 2024. The
                    // DateTime constructor throws on impossible values, and the catch below shows
                    // that exception as a message.
                    DateTime data = new DateTime(2000 + ano, mes, dia, hora, minuto, segundo);
                    MessageBox.Show(data.ToString());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region Funções biométricas
        private void gerenciadorBiomêtricoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.lvwComunicador.FocusedItem == null)
            {
                MessageBox.Show(
                    "Selecione um item para exibir o gerenciador biométrico.",
                    this.Text,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            else if (com.ListaEquipamentos[lvwComunicador.FocusedItem.Index].Status == StatusEquipamento.Desconectado)
            {
                MessageBox.Show(
                        "O Equipamento deve estar conectado para que o gerenciador biométrico seja executado.",
                        this.Text,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
            }
            else
            {
                //executa gerenciador o biométrico
                int ret = com.ListaEquipamentos[lvwComunicador.FocusedItem.Index].GerenciadorBiometrico();
                // The biometric manager runs inside the device call; only a nonzero code produces
                // feedback here.
                if (ret != 0)
                {
                    ExibeMensagemErro(ret);
                }
            }
        }
        #endregion

        #region Coleta de dados
        private void coletaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.lvwComunicador.FocusedItem == null)
            {
                MessageBox.Show(
                    "Selecione um item para testar a coleta.",
                    this.Text,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            else if (com.ListaEquipamentos[lvwComunicador.FocusedItem.Index].Status == StatusEquipamento.Desconectado)
            {
                MessageBox.Show(
                        "O Equipamento deve estar conectado para que a coleta seja realizada.",
                        this.Text,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
            }
            else
            {
                //executa a tela de coleta
                FObterRegistros tela = new FObterRegistros(com.ListaEquipamentos[lvwComunicador.FocusedItem.Index]);
                tela.ShowDialog();
            }
        }

        #endregion

        #region Liberar acesso
        private void liberarAcessoToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.lvwComunicador.FocusedItem == null)
            {
                MessageBox.Show(
                    "Selecione um item para liberar o acesso.",
                    this.Text,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            else
            {
                //executa a a liberação do acesso.
                int ret = com.ListaEquipamentos[lvwComunicador.FocusedItem.Index].LiberarAcesso(indiceCmbAcesso, edtTexto1.Text, edtTexto2.Text, 10);
                if (ret != 0)
                {
                    ExibeMensagemErro(ret);
                }
            }

        }
        #endregion

        private void cbkRRD_CheckedChanged(object sender, EventArgs e)
        {
            // Each check creates a new ReconhecimentoRemoto and initializes it with
            // BancoDigitais.mdb, a file in the same folder as dirAtual. Unchecking the box does
            // nothing here.
            if (cbkRRD.Checked)
            {
                reconhecimentoRemoto = new ReconhecimentoRemoto();
                // A nonzero result only shows an error. The box stays checked and the object is
                // still kept in the field.
                if(reconhecimentoRemoto.InicializaRRD(Path.GetDirectoryName(dirAtual) + "\\BancoDigitais.mdb") != 0)
                {
                    MessageBox.Show("Não foi possível iniciar o reconhecimento remoto.", this.Text,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void formatarMemóriaToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.lvwComunicador.FocusedItem == null)
            {
                MessageBox.Show(
                    "Selecione um item para liberar o acesso.",
                    this.Text,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            else
            {
                int ret;
                // Shows the wait cursor while the device call runs on the UI thread. The finally
                // block restores the normal cursor even if the call throws.
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    ret = com.ListaEquipamentos[lvwComunicador.FocusedItem.Index].FormatarEquipamento();
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
                // ret is checked only after the cursor has been reset, so error and success
                // messages appear with the normal cursor.
                if (ret != 0)
                {
                    ExibeMensagemErro(ret);
                }
                else
                {
                    MessageBox.Show("Memória formatada com sucesso!",
                                    this.Text, 
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);
                }
            }
        }

        private void exportarDigitaisToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (this.lvwComunicador.FocusedItem == null)
            {
                MessageBox.Show(
                    "Selecione um item para importar as digitais.",
                    this.Text,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            else if (com.ListaEquipamentos[lvwComunicador.FocusedItem.Index].Status == StatusEquipamento.Desconectado)
            {
                MessageBox.Show(
                        "O Equipamento deve estar conectado para que a operação seja realizada.",
                        this.Text,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
            }
            else
            {
                // Passes the state of cbkShowProgressExportFinger to the export. Zero means
                // success.
                int ret = com.ListaEquipamentos[lvwComunicador.FocusedItem.Index].ExportarDigitais(cbkShowProgressExportFinger.Checked);
                if (ret != 0)
                {
                    ExibeMensagemErro(ret);
                }
                else
                {
                    MessageBox.Show("Digitais exportadas com sucesso!!!",
                                    this.Text,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Information);
                }
            }
        }
    }
}
