namespace Brarerix.Comunicador
{
  using System;
  using System.IO;
  using System.Reflection;
  using System.Windows.Forms;
  using System.Timers;

  using RalvoRix;
  using RalvoRix.Util;
  using RalvoRix.Framework.Biometria;

  using Brarerix.Net.Protocolo;

  using Brarerix.Util;
  using Brarerix.Controles;
  using GerenciadorDigitais;

  
  /// <summary>
  /// Coordinates one turnstile's fingerprint reader through a ContextBiometria strategy chosen by
  /// reader brand. Every maintenance operation raises modoManutencaoBiometrica while it runs and
  /// lowers it in a finally block, so ModoManutencaoBiometria reports whether an operation is in
  /// progress.
  /// </summary>
  public class GerenciadorBiometrico : IDisposable
  {
    private ContextBiometria biometric;
    private UsuariosBio usuariosBio = new UsuariosBio();
    private ComunicadorObjetos comunicadorObjetos;
    private FProgressoAtualizacao fProgressoAtualizacao;
    private FGerenciadorBiometrico fGerenciadorBiometrico;
    private ProtocoloPacotes protocolo;
    private bool disposed = false;
    private bool modoManutencaoBiometrica = false;
    private StatusEquipamento statusEquipamento;
    private string numSerie = "";


    /// <summary>
    /// Contrutora da classe GerenciadorBiometrico
    /// </summary>
    /// <param name="numSerie">Número de série do equipamento ligado ao protocolo</param>
    /// <param name="protocolo">Objeto de protocolo que deve estar aberto com a catraca</param>
    /// <param name="comunicadorObjetos">Comunicador de Objetos criados</param>
    public GerenciadorBiometrico(string numSerie, ProtocoloPacotes protocolo, Object comunicadorObjetos)
    {
      this.comunicadorObjetos = (ComunicadorObjetos)comunicadorObjetos;
      this.numSerie = numSerie;

      this.protocolo = protocolo;
      // Only the Suprema and Virdi brands create a strategy. For any other TipoLeitorBio,
      // biometric stays null, and every later method that calls biometric, Dispose aside, will
      // throw a NullReferenceException.
      switch (this.comunicadorObjetos.TipoLeitorBio)
      {
        case LeitorBio.Suprema:
          biometric = new ContextBiometria(new BiometriaSupremaStrategy());
          break;
        case LeitorBio.Virdi:
          biometric = new ContextBiometria(new BiometriaVirdiStrategy());
          break;
      }


      // The handler is subscribed even when no strategy was created. Dispose removes it with an
      // equal delegate, because delegate equality compares target and method, so the removal works
      // without keeping the original instance.
      protocolo.OnDesconecta += new Brarerix.Net.DesconectaDelegate(TratarDesconexao);
      if (biometric != null)
      {        
        // The strategy reports list entries, progress steps and progress totals back through these
        // three callbacks. They all write to fProgressoAtualizacao, which is null outside a screen
        // session, so they must tolerate that.
        this.biometric.ConfiguraClasse(this.protocolo, ComunicadorDefs.Config.TempoEsperaRespostaBio, numSerie, this.comunicadorObjetos.LogEventos);
        this.biometric.SetUsuarioBiometriaDelegate(this.CarregarListaUsuarios);
        this.biometric.SetProgressoOperacao(this.ProgressoOperacao);
        this.biometric.SetConfiguraProgresso(this.ConfiguraProgresso);
      }
    }


    /// <summary>
    /// Função de tratamento caso o protocolo seja desconectado.
    /// </summary>
    private void TratarDesconexao()
    {
      this.AlteraStatusEquipamento(StatusEquipamento.Desconectado);
    }


    /// <summary>
    /// Metódo responsável por acertar a lista para o novo formato(agrupando as digitais num array só)
    /// </summary>
    /// <param name="usuariosConversao">Lista de usuarios que deverão ser conversoridos</param>
    private void AcertarListaUsuariosTipoConversao(UsuariosBio usuariosConversao, TTipoConversao tipoConversao)
    {
      //Montar a lista de digitais de acordo com que a nova
      for (int i = 0; i < usuariosConversao.QuantidadeUsuarios; i++)
      {
        // These counters restart for each user. posicaoOrigem walks the source TemplatesData one
        // old-template width at a time, and posicaoDestino walks the rebuilt buffer one
        // TamanhoTemplate at a time.
        int tamanhoTemplateOrigem = 0;
        int posicaoOrigem = 0;
        int posicaoDestino = 0;

        // A user with zero templates has no slot width and keeps an empty TemplatesData.
        int quantidadeTemplatesOrigem = usuariosConversao[i].NumOfTemplates;
        // Low resolution keeps the even-indexed templates (5 templates become 3) and high
        // resolution doubles them.
        if (tipoConversao == TTipoConversao.tcBaixaResolucao)
        {
          usuariosConversao[i].NumOfTemplates = (usuariosConversao[i].NumOfTemplates + 1) / 2;
        }
        else
        {
          usuariosConversao[i].NumOfTemplates = usuariosConversao[i].NumOfTemplates * 2;
        }

        // The source slot width comes from the real data length, not from TamanhoTemplate. For
        // example, 1 536 bytes over 3 templates gives a step of 512 bytes per slot.
        tamanhoTemplateOrigem = quantidadeTemplatesOrigem > 0 ? usuariosConversao[i].TemplatesData.Length / quantidadeTemplatesOrigem : 0;
        // The destination buffer is sized from the new count times TamanhoTemplate. Any source
        // bytes past TamanhoTemplate in each slot are dropped.
        byte[] template = new byte[usuariosConversao[i].NumOfTemplates * usuariosConversao.TamanhoTemplate];
        byte[] templateValido = new byte[usuariosConversao.TamanhoTemplate];
        for (int x = 0; x < quantidadeTemplatesOrigem; x++)
        {
          if (tipoConversao == TTipoConversao.tcBaixaResolucao)
          {
            // Low resolution keeps templates 0, 2, 4 and so on, and packs them contiguously.
            if (x % 2 == 0)
            {
              // Montando os templates validos
              Array.Copy(usuariosConversao[i].TemplatesData, posicaoOrigem, templateValido, 0, usuariosConversao.TamanhoTemplate);

              // Montando o controle dos novos templates
              Array.Copy(templateValido, 0, template, posicaoDestino, templateValido.Length);
              posicaoDestino = posicaoDestino + templateValido.Length;
            }
          }
          else
          {
            // Montando os templates validos
            Array.Copy(usuariosConversao[i].TemplatesData, posicaoOrigem, template, posicaoDestino, usuariosConversao.TamanhoTemplate);
            // Montando o controle dos novos templates
            posicaoDestino = posicaoDestino + templateValido.Length;
            // High resolution writes each source template twice in a row, so 2 templates A and B
            // become A A B B.
            Array.Copy(usuariosConversao[i].TemplatesData, posicaoOrigem, template, posicaoDestino, usuariosConversao.TamanhoTemplate);
            posicaoDestino = posicaoDestino + templateValido.Length;
          }
          posicaoOrigem = posicaoOrigem + tamanhoTemplateOrigem;
        }

        // TemplatesData is replaced with a fresh array rather than written in place, so any other
        // reference to the old array still holds the unconverted bytes.
        usuariosConversao[i].TemplatesData = template;

        // This uses the 1-based user count as the progress position. The caller sets the total to
        // QuantidadeUsuarios + 2, which leaves the last two steps for writing the file.
        fProgressoAtualizacao.SetInfoAtualizacao((i + 1), "Convertendo digitais...");
      }
    }

    /// <summary>
    /// These two methods only toggle the flag that ModoManutencaoBiometria reports. They do not
    /// turn the reader on or off.
    /// </summary>
    public void InicializarTransacao()
    {
      this.modoManutencaoBiometrica = true;
    }
    public void FinalizarTransacao()
    {
      this.modoManutencaoBiometrica = false;
    }

    /// <summary>
    /// Carrega a informação dos templates.
    /// </summary>
    /// <param name="controlaModoManutencaoBiometrica">Bool que diz se o método deve ligar/desligar o leitor</param>
    private int CarregarInformacoesModuloBio(bool controlaModoManutencaoBiometrica)
    {
      // A return code of 0 means success. Any other value is a code from the strategy, or ERRO when
      // listing the users throws.
      int rc = 0;
      if (controlaModoManutencaoBiometrica)
      {
        this.modoManutencaoBiometrica = true;
        this.comunicadorObjetos.LogEventos.AdicionarInformacao(string.Format("Carregando informações do modulo biométrico do equipamento {0}.", this.numSerie));
        // Calling OnOffBiometricReader(false) takes the reader out of normal use before it is
        // read. When controlaModoManutencaoBiometrica is true, that failure path returns before
        // the try block, so the flag set just above is left raised.
        rc = biometric.OnOffBiometricReader(false);

        // ERRO_EQUIPAMENTO_OCUPADO is the one code given its own "equipment in use" message. All
        // other non-zero codes return silently here.
        if (rc == RetornoDefs.ERRO_EQUIPAMENTO_OCUPADO)
        {
          this.comunicadorObjetos.LogEventos.AdicionarErro("Não foi possível inicializar o Gerenciador Biométrico, pois o equipamento encontra-se em uso.");
          if (fProgressoAtualizacao != null)
          {
            fProgressoAtualizacao.SetInfoAtualizacao("Não foi possível inicializar o Gerenciador Biométrico. Equipamento Ocupado.");
            fProgressoAtualizacao.ShowMessageBox("Não foi possível inicializar o Gerenciador Biométrico, pois o equipamento encontra-se em uso.", MessageBoxButtons.OK, MessageBoxIcon.Stop);
          }
        }
        if (rc != 0)
        {
          return rc;
        }
      }

      try
      {
        // This fills usuariosBio with the reader's capacity and template counts.
        rc = biometric.ReadInfoBiometricReader(this.usuariosBio);

        if (rc != 0)
        {
          // Erro ao ler os dados da catraca
          if (fProgressoAtualizacao != null)
          {
            fProgressoAtualizacao.SetInfoAtualizacao("Erro ao ler as informações do leitor biométrico");
          }
          return rc;
        }
        if (fProgressoAtualizacao != null)
        {
          fProgressoAtualizacao.SetInfoAtualizacao(0, "Informações obtidas de configurações obtidas.");
        }

        // Clear empties the user list, but the code keeps relying on
        // QuantidadeTemplatesCadastardas just below. That counter must therefore come from the
        // reader info just read, not from the list.
        this.usuariosBio.Clear();

        // Verificar se existem digitais cadastradas
        if (this.usuariosBio.QuantidadeTemplatesCadastardas > 0)
        {
          // Verificar a montagem da lista para a conversão
          if (fProgressoAtualizacao != null)
          {
            fProgressoAtualizacao.SetInfoAtualizacao(0, "Listando usuários cadastrados...");
          }

          try
          {
            // The users arrive through the CarregarListaUsuarios callback, which refills
            // usuariosBio one entry at a time.
            rc = biometric.ListarUsuarios();

            if (rc != 0)
            {
              if (fProgressoAtualizacao != null)
              {
                fProgressoAtualizacao.SetInfoAtualizacao("Erro ao listar os usuários do leitor biométrico");
              }
              return rc;
            }
          }
          catch (Exception)
          {
            if (fProgressoAtualizacao != null)
            {
              fProgressoAtualizacao.SetInfoAtualizacao("Erro ao carregar a lista dos usuários...");
            }
            return RetornoDefs.ERRO;
          }
        }

        if (fProgressoAtualizacao != null)
        {
          fProgressoAtualizacao.SetInfoAtualizacao(0, "Informações obtidas do leitor Biométrico.");
        }

        return 0;     // Todos os valores obtidos
      }
      finally
      {
        // This runs on every exit path, including the early returns above. The flag is lowered
        // only when this call raised it, so callers that manage the flag themselves keep it.
        if (controlaModoManutencaoBiometrica)
        {
          this.modoManutencaoBiometrica = false;
        }
        if ((rc != 0) && (fProgressoAtualizacao != null))
        {
          fProgressoAtualizacao.SetInfoAtualizacao("Erro ao obter informações da biometria...");
        }
      }
    }


    /// <summary>
    /// Função para carregar os valores da lista de usuários
    /// </summary>
    /// <param name="dadosUsuarios">Parâmetro que vai trazendo os valores dos usuários.</param>
    private void CarregarListaUsuarios(DadosUsuarios dadosUsuarios, bool inicioEnvio)
    {
      // The first entry of a transfer resets the list and the progress total. Each later entry is
      // appended to the list as it arrives.
      if (inicioEnvio)
      {
        if (fProgressoAtualizacao != null)
        {
          fProgressoAtualizacao.ConfiguraProgresso(dadosUsuarios.TotalDados, "Listando usuários.");
        }
        this.usuariosBio.Clear();
      }
      this.usuariosBio.AdicionaUsuario(dadosUsuarios.IdUsuario, dadosUsuarios.NumeroTemplates, dadosUsuarios.AdministrationLevel,dadosUsuarios.SecurityLevel);
      if (fProgressoAtualizacao != null)
      {
        fProgressoAtualizacao.SetInfoAtualizacao(dadosUsuarios.QuantidadeDadosRecebidos, "Carregando lista de usuários...");
      }
      // The transfer is complete when the received count reaches TotalDados.
      if (dadosUsuarios.TotalDados == dadosUsuarios.QuantidadeDadosRecebidos)
      {
        if (fProgressoAtualizacao != null)
        {
          fProgressoAtualizacao.SetInfoAtualizacao(dadosUsuarios.QuantidadeDadosRecebidos, "Lista de usuários carregada com sucesso.");
        }
      }
    }


    /// <summary>
    /// Função utilizada para atualizar o progresso da operação.
    /// </summary>
    /// <param name="valueIncrement">Incremento da posição do progresso (-1 apenas exibe o texto).</param>
    /// <param name="textoProgresso">Texto a ser exibido.</param>
    private void ProgressoOperacao(int valueIncrement, string textoProgresso)
    {
      if (this.fProgressoAtualizacao != null)
      {
        // SetCurrentPosition is called before the branch, so even a text-only update with -1 is
        // passed to it first.
        int progressoAtual = this.fProgressoAtualizacao.SetCurrentPosition(valueIncrement);
        if (valueIncrement == -1)
        {
          this.fProgressoAtualizacao.SetInfoAtualizacao(textoProgresso);
        }
        else if (string.IsNullOrEmpty(textoProgresso))
        {
          this.fProgressoAtualizacao.SetInfoAtualizacao(progressoAtual);
        }
        else
        {
          this.fProgressoAtualizacao.SetInfoAtualizacao(progressoAtual, textoProgresso);
        }
      }
    }


    private void ConfiguraProgresso(int totalItemAtualizar, string mensagemProgresso)
    {
      // A null or empty message falls back to "Aguarde...".
      String texto = mensagemProgresso;

      if (String.IsNullOrEmpty(texto))
      {
        texto = "Aguarde...";
      }
      if (this.fProgressoAtualizacao != null)
      {
        fProgressoAtualizacao.ConfiguraProgresso(totalItemAtualizar, texto);
      }
    }

    /// <summary>
    /// Função responsável por atualizar o status do equipamento na tela.
    /// </summary>
    /// <param name="statusEquipamento">Parâmetro que informa o status do equipamento.</param>
    internal void AlteraStatusEquipamento(StatusEquipamento statusEquipamento)
    {
      // Without a progress form the status is not stored at all. A disconnect outside a screen
      // session is therefore not remembered in statusEquipamento.
      if (this.fProgressoAtualizacao == null)
        return;

      this.statusEquipamento = statusEquipamento;

      if (fGerenciadorBiometrico != null && !fGerenciadorBiometrico.IsDisposed)
        this.fGerenciadorBiometrico.AtualizaStatusEquipamento(statusEquipamento);

      if (fProgressoAtualizacao != null && !fProgressoAtualizacao.IsDisposed)
      {
        if (statusEquipamento == StatusEquipamento.Conectado)
        {
          this.fProgressoAtualizacao.SetInfoAtualizacao("Equipamento reconectado.");
        }
        else
        {
          this.fProgressoAtualizacao.SetInfoAtualizacao("Equipamento desconectado!");
        }
      }
    }

    /// <summary>
    /// This reuses the management form unless it was never created or has been closed, in which
    /// case a new one is built.
    /// </summary>
    internal void ExibirFormularioGB(Control parentControl, bool exibeControls = true)
    {
      if (this.fGerenciadorBiometrico == null || this.fGerenciadorBiometrico.IsDisposed)
      {
        this.fGerenciadorBiometrico = new FGerenciadorBiometrico(this);
      }

      fGerenciadorBiometrico.ExibeFormularioDocked(parentControl, this.statusEquipamento, exibeControls);
    }

    /// <summary>
    /// Esta rotina executa o gerenciador biométrico do equipamento representado pela instância do comunicador.
    /// Essa rotina retorna quando o usuário fechar a janela do gerenciador biométrico.
    /// </summary>
    internal int ExecutarGerenciadorBiometrico(StatusEquipamento statusEquipamento)
    {
      // ShowModoManutencaoBiometria blocks until the window closes. Clearing both form references
      // afterwards makes the next run create fresh forms.
      try
      {
        this.statusEquipamento = statusEquipamento;

        if (fProgressoAtualizacao == null || fProgressoAtualizacao.IsDisposed)
          fProgressoAtualizacao = new FProgressoAtualizacao("Gerenciador Biométrico: ", numSerie);

        fProgressoAtualizacao.ShowModoManutencaoBiometria(this);

        fGerenciadorBiometrico = null;
        fProgressoAtualizacao = null;
        return 0;
      }
      catch (Exception ex)
      {
        this.comunicadorObjetos.LogEventos.AdicionarExcecao(string.Format("Não foi possível iniciar o gerenciador biométrico para o equipamento {0}", this.numSerie), ex);
        return RetornoDefs.ERRO;
      }
    }

    /// <summary>
    /// Esta rotina executa a exportação de digitais do equipamento representado pela instância do comunicador e retorna seu status.
    /// </summary>
    /// <returns>
    /// 0 se o processo terminar normalmente;
    /// código de erro caso algum erro tenha ocorrido.
    /// </returns>
    internal int ExecutarExportacaoDigitais(StatusEquipamento statusEquipamento, bool mostraTelaProgresso = true)
    {
      int rc = 0;
      try
      {
        this.statusEquipamento = statusEquipamento;
        if (mostraTelaProgresso)
        {
          if (fProgressoAtualizacao == null || fProgressoAtualizacao.IsDisposed)
          {
            fProgressoAtualizacao = new FProgressoAtualizacao("Gerenciador Biométrico: ", numSerie);
          }
          rc = fProgressoAtualizacao.ShowModoExportacaoDigitais(this);
        }
        else
        {
          // ERRO_GB_EXPORTARDIGITAIS is returned unless both the export and the erase succeed.
          // Without a screen, the export is followed by erasing every fingerprint on the reader.
          rc = RetornoDefs.ERRO_GB_EXPORTARDIGITAIS;
          if (this.ExportarDigitaisCatraca(mostraTelaProgresso))
          {
            // Calling ApagarTodos(false, true) skips the reload but turns the reader off and
            // raises the flag itself, since ExportarDigitaisCatraca's CriarBackup has already
            // lowered the flag.
            if (this.ApagarTodos(false, true))
            {
              rc = 0;
            }
          }
        }

        this.fGerenciadorBiometrico = null;
        this.fProgressoAtualizacao = null;
        return rc;
      }
      catch (Exception ex)
      {
        this.comunicadorObjetos.LogEventos.AdicionarExcecao(string.Format("Não foi possível iniciar o gerenciador biométrico para o equipamento {0}", this.numSerie), ex);
        return RetornoDefs.ERRO;
      }
    }


    /// <summary>
    /// Esta rotina executa a conversão do arquivo onde será salvo o backup das digitais de acordo com tipo escolhido para a conversão.
    /// </summary>
    /// <param name="arquivoOrigem">Path do arquivo a ser convertido.</param>
    /// <param name="tipoConversao">(tcBaixaResolucao) gera o arquivo com sufixo "br" a partir do arquivo de origem. (tcAltaResolucao) gera o arquivo original a partir de um arquivo "br". </param>
    /// <returns>true caso a conversão seja realizada com sucesso, senão, false.</returns>
    internal bool ConverterAquivoBKP(FileStream arquivoOrigem, TTipoConversao tipoConversao)
    {
      FileStream arquivoDestino = null;
      bool Retorno = false;
      string nomeArquivoDestino = "";


      comunicadorObjetos.LogEventos.AdicionarInformacao(string.Format("Iniciando a conversão do arquivo de Backup do equipamento {0}.", this.numSerie));

      // fProgressoAtualizacao is used here without a null check, so this method requires an open
      // progress form.
      fProgressoAtualizacao.SetInfoAtualizacao(0, "Verificando arquivos...");
      if (arquivoOrigem == null || (!System.IO.File.Exists(arquivoOrigem.Name)))
      {
        fProgressoAtualizacao.SetInfoAtualizacao("Arquivo inválido...");
        this.comunicadorObjetos.LogEventos.AdicionarErro(string.Format("O arquivo informado para o equipamento {0} esta inválido", this.numSerie));
        return false;
      }

      fProgressoAtualizacao.SetInfoAtualizacao("Carregando usuários...");

      // Low resolution writes to the source name plus "br". High resolution strips the last two
      // characters, so "x.bkpbr" becomes "x.bkp". The source name is assumed to end in "br" in
      // that case.
      nomeArquivoDestino = arquivoOrigem.Name + "br";
      if (tipoConversao == TTipoConversao.tcAltaResolucao)
      {
        nomeArquivoDestino = arquivoOrigem.Name.Substring(0, arquivoOrigem.Name.Length - 2);
      }

      // Lista de usuarios que deverão ser carregados.
      UsuariosBio usuariosConversao = new UsuariosBio();

      // Verificar se conseguiu carregar os usuários.
      if (!this.biometric.CarregarUsuariosArquivo(arquivoOrigem, usuariosConversao))
      {
        fProgressoAtualizacao.SetInfoAtualizacao("Erro ao carregar usuários.");
        return false;
      }

      fProgressoAtualizacao.ConfiguraProgresso(usuariosConversao.QuantidadeUsuarios + 2, "Convertendo digitais...");

      // Acertar a lista para a conversão.
      AcertarListaUsuariosTipoConversao(usuariosConversao, tipoConversao);


      try
      {
        // FileMode.Create overwrites any file already at the destination path.
        arquivoDestino = new FileStream(nomeArquivoDestino, System.IO.FileMode.Create, System.IO.FileAccess.Write);

        try
        {
          fProgressoAtualizacao.SetInfoAtualizacao(usuariosConversao.QuantidadeUsuarios + 1, "Gerando novo arquivo...");
          Retorno = this.biometric.GravarArquivoUsuarios(arquivoDestino, usuariosConversao);
        }
        finally
        {
          // The stream is closed before the delete, because Windows will not delete a file that is
          // still open. A failed write removes the partial file.
          arquivoDestino.Close();
          arquivoDestino = null;

          // Testar se a gravação foi um sucesso.
          if (!Retorno)
          {
            fProgressoAtualizacao.SetInfoAtualizacao(usuariosConversao.QuantidadeUsuarios + 1, "Falha ao gravar o arquivo.");
            System.IO.File.Delete(nomeArquivoDestino);    // Apagar o arquivo.
          }
          else
          {
            fProgressoAtualizacao.SetInfoAtualizacao(usuariosConversao.QuantidadeUsuarios + 2, "Conversão realizada com sucesso.");
          }
        }
        return Retorno;
      }
      catch (Exception ex) //erro ao tentar gravar o arquivo de backup
      {
        fProgressoAtualizacao.SetInfoAtualizacao("Falha ao gravar o arquivo.");
        this.comunicadorObjetos.LogEventos.AdicionarExcecao(
                string.Format("Não foi possível criar o arquivo {0}, para o equipamento {1}", nomeArquivoDestino, this.numSerie), ex);
        return false;
      }
    }

    /// <summary>
    /// Verifica se o leitor biométrico está em modo de manutenção.
    /// </summary>
    /// <returns>True se o leitor estiver em modo de manutenção, senão, falso.</returns>
    internal bool ModoManutencaoBiometria()
    {
      return this.modoManutencaoBiometrica;
    }


    /// <summary>
    /// Carrega os dados da biometria.
    /// </summary>
    /// <returns>True se o carregamento das informações for bem sucedido, senão, falso.</returns>
    internal bool CarregarDadosBiometria(bool entrarModoManutencaoBiometrica)
    {
      // The form is told the equipment is busy for the duration of the load, and is told it is
      // ready again only on success.
      if (this.fGerenciadorBiometrico != null)
      {
        fGerenciadorBiometrico.AtualizaStatusEquipamento(false);
      }

      int rc = this.CarregarInformacoesModuloBio(entrarModoManutencaoBiometrica);

      if (rc != 0)
      {
        // The flag is forced down on failure even when this call did not raise it, which also
        // clears the flag for an enclosing operation.
        this.modoManutencaoBiometrica = false;
        return false;
      }
      else
      {
        if (this.fGerenciadorBiometrico != null)
        {
          fGerenciadorBiometrico.ConfiguraFormulario();
        }
      }

      if (this.fGerenciadorBiometrico != null)
      {
        fGerenciadorBiometrico.AtualizaStatusEquipamento(true);
      }

      return true;
    }


    /// <summary>
    /// Esta rotina apaga todas as impressões digitais do leitor biométrico.
    /// </summary>
    /// <returns>true caso o processo seja realizado com sucesso, false caso algum erro ocorra no processo.</returns>
    internal bool ApagarTodos(bool carregarInformacoes = true, bool entrarModoManutencaoBiometrica = true)
    {
      int rc = 0;
      try
      {
        // Passing false for entrarModoManutencaoBiometrica lets a caller that already turned the
        // reader off and holds the flag reuse this method. RestauraBKPDigitais does this without
        // dropping its own flag early.
        if (entrarModoManutencaoBiometrica)
        {
          modoManutencaoBiometrica = true;
          this.comunicadorObjetos.LogEventos.AdicionarInformacao(string.Format("Iniciando a processo de apagar todas as digitais do equipamento {0}.", this.numSerie));

          rc = biometric.OnOffBiometricReader(false);
          if (rc != 0)
          {
            // This early return is outside the inner try block, so it lowers the flag itself.
            modoManutencaoBiometrica = false;
            return false;
          }
        }

        try
        {
          rc = biometric.ApagarTodosTemplates();

          if (rc != 0)
          {
            if (fProgressoAtualizacao != null)
            {
              fProgressoAtualizacao.SetInfoAtualizacao("Ocorreram erros ao tentar apagar as digitais.");
            }
            return false;
          }

          if (carregarInformacoes)
          {
            rc = this.CarregarInformacoesModuloBio(false);
            if (rc != 0)
            {
              return false;
            }
          }

          if (fProgressoAtualizacao != null)
          {
            fProgressoAtualizacao.SetInfoAtualizacao(0, "Todas as digitais foram apagadas com sucesso!");
          }
          
          return true;
        }
        finally
        {
          if (entrarModoManutencaoBiometrica)
          {
            modoManutencaoBiometrica = false;
          }
        }
      }
      catch (Exception ex)
      {
        this.comunicadorObjetos.LogEventos.AdicionarExcecao("Ocorreram erros ao tentar apagar as digitais.", ex);
        return false;
      }
    }


    /// <summary>
    /// Esta rotina grava a resolução baixa ou alta no leitor biométrico.
    /// </summary>
    /// <returns>true caso o processo seja realizado com sucesso, false caso algum erro ocorra no processo.</returns>
    internal bool GravarResolucao(bool padraoBR)
    {
      int rc;
      int CntPosicao = 0;

      // The flag is lowered in the outer finally block on every path.
      this.modoManutencaoBiometrica = true;

      try
      {
        this.comunicadorObjetos.LogEventos.AdicionarInformacao(string.Format("Iniciando a alteração da resolução do equipamento {0}.", this.numSerie));

        rc = this.biometric.OnOffBiometricReader(false);
        if (rc != 0)
        {
          return false;
        }

        if (this.CarregarInformacoesModuloBio(false) != 0)
        {
          return false;
        }

        // Resolution is changed only on an empty reader. Any enrolled template makes this return
        // false with no message.
        if (this.usuariosBio.QuantidadeTemplatesCadastardas > 0)
        {
          return false;
        }

        // gravar resolução
        try
        {
          // Ajustar a progressbar.
          this.fProgressoAtualizacao.SetInfoAtualizacao(CntPosicao++);

          rc = this.biometric.GravarResolucao(padraoBR);
          if (rc != 0)
          {
            this.fProgressoAtualizacao.SetInfoAtualizacao(CntPosicao, "Erro ao configurar a resolução do leitor biométrico");
            this.comunicadorObjetos.LogEventos.AdicionarErro("Ocorreram erros ao tentar configurar a resolução do leitor biométrico.");
            return false;
          }

          // Ajustar a progressbar.
          this.fProgressoAtualizacao.SetInfoAtualizacao(CntPosicao++);

          // Carregar os dados da biometria.
          if (!this.CarregarDadosBiometria(false))
          {
            return false;
          }

          this.fProgressoAtualizacao.SetInfoAtualizacao(0, "Gravação da configuração de resolução realizada com sucesso");
          return true;
        }
        catch (Exception ex)
        {
          this.fProgressoAtualizacao.SetInfoAtualizacao("Erro na gravação da resolução do leitor biométrico");
          this.comunicadorObjetos.LogEventos.AdicionarExcecao("Ocorreram erros ao tentar configurar a resolução do leitor biométrico.", ex);
          this.fProgressoAtualizacao.ShowMessageBox("Erro ao tentar configurar a resolução do leitor biométrico: " + ex.Message, MessageBoxButtons.OK, MessageBoxIcon.Stop);
          return false;
        }
      }
      finally
      {
        this.modoManutencaoBiometrica = false;
      }
    }

    public int GravarRegistroUsuarioBD(Byte[] registro)
    {

      return this.biometric.GravarUsuarioDB(registro);
    }

    /// <summary>
    /// Esta rotina restaura as configurações padrão do Gerenciador Biométrico.
    /// </summary>
    /// <returns>true caso o processo seja realizado com sucesso, false caso algum erro ocorra no processo.</returns>
    internal bool RestaurarPadrao()
    {
      int rc = 0;

      // fGerenciadorBiometrico must be set here. It is dereferenced with no null check, both here
      // and in the finally block.
      this.fGerenciadorBiometrico.AtualizaStatusEquipamento(false);

      this.modoManutencaoBiometrica = true;
      try
      {
        this.comunicadorObjetos.LogEventos.AdicionarInformacao(string.Format("Iniciando o processo de restauração padrão do equipamento {0}.", this.numSerie));

        rc = this.biometric.OnOffBiometricReader(false);
        if (rc != 0)
        {
          return false;
        }
        try
        {
          rc = this.CarregarInformacoesModuloBio(false);
          if (rc != 0)
          {
            return false;
          }

          string arquivoIni = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
          // The default parameters are read from Biometria.ini in the executable's folder.
          arquivoIni = arquivoIni + @"\Biometria.ini";

          IniFile iniFile = new IniFile(arquivoIni);

          // The enrolled template count is passed to the strategy.
          rc = this.biometric.RestaurarPadrao(iniFile, usuariosBio.QuantidadeTemplatesCadastardas);

          if (rc != 0)
          {
            this.fProgressoAtualizacao.SetInfoAtualizacao("Não foi possível alterar/salvar os parâmetros do leitor biométrico.");
            this.comunicadorObjetos.LogEventos.AdicionarErro("Ocorreram erros ao tentar alterar/salvar os parâmetros do leitor biométrico.");
            return false;
          }

          this.fProgressoAtualizacao.SetInfoAtualizacao(0, GerenciadorBiometricoDefs.MSG_RESTOREPADRAO_OK);
          return true;
        }
        catch (Exception ex)
        {
          this.comunicadorObjetos.LogEventos.AdicionarExcecao("Ocorreram erros ao tentar restaurar as configurações padrão no leitor biométrico.", ex);
          this.fProgressoAtualizacao.SetInfoAtualizacao("Ocorreram erros ao tentar restaurar as configurações padrão no leitor biométrico.");
          return false;
        }
      }
      finally
      {
        this.fGerenciadorBiometrico.AtualizaStatusEquipamento(true);

        // Only this operation turns the reader back on afterwards. It does so on every path,
        // including failures, and ignores the return code.
        biometric.OnOffBiometricReader(true);
        this.modoManutencaoBiometrica = false;
      }
    }


    /// <summary>
    /// Esta rotina cria um arquivo de backup do equipamento representado pela instância desse comunicador.
    /// </summary>
    /// <returns>true caso o processo seja realizado com sucesso, false caso algum erro ocorra no processo.</returns>
    internal bool CriarBackup(FileStream arquivoBackup, bool exportacaoDigitais = false)
    {
      if (fGerenciadorBiometrico != null)
      {
        fGerenciadorBiometrico.AtualizaStatusEquipamento(false);
      }

      this.modoManutencaoBiometrica = true;
      UsuariosBio usuarios = new UsuariosBio();
      try
      {
        if (exportacaoDigitais)
        {
          this.comunicadorObjetos.LogEventos.AdicionarInformacao(string.Format("Iniciando a exportação das digitais do equipamento {0}.", this.numSerie));
        }
        else
        {
          this.comunicadorObjetos.LogEventos.AdicionarInformacao(string.Format("Iniciando a criação do backup das digitais do equipamento {0}.", this.numSerie));
        }

        int rc = this.biometric.OnOffBiometricReader(false);
        if (rc != 0)
        {
          return false;
        }

        rc = this.CarregarInformacoesModuloBio(false);
        if (rc != 0)
        {
          return false;
        }

        // The backup works on a copy, so callback refills of usuariosBio during CriarBackup do not
        // change the list being written.
        this.usuariosBio.CopyTo(usuarios);
        try
        {
          
          if (this.fProgressoAtualizacao != null)
          {
            if (!exportacaoDigitais)
            {
              // The progress total is the user count plus 1, which leaves one final step after the
              // users.
              this.fProgressoAtualizacao.ConfiguraProgresso(usuarios.QuantidadeUsuarios + 1, "Iniciando processo de backup.");
            }
            else
            {
              this.fProgressoAtualizacao.ConfiguraProgresso(usuarios.QuantidadeUsuarios + 1, "Iniciando processo de exportação.");
            }
          }

          rc = this.biometric.CriarBackup(usuarios, arquivoBackup, exportacaoDigitais);
          if (rc != 0)
          {
            return false;
          }

          if (!exportacaoDigitais)
          {
            this.comunicadorObjetos.LogEventos.AdicionarInformacao(string.Format("Criação do backup das digitais do equipamento {0} foi realizado com sucesso.", this.numSerie));
          }
          else
          {
            this.comunicadorObjetos.LogEventos.AdicionarInformacao(string.Format("Exportação das digitais do equipamento {0} foi realizada com sucesso.", this.numSerie));
          }

          if (this.fProgressoAtualizacao != null)
          {
            this.fProgressoAtualizacao.SetInfoAtualizacao(0, "Arquivo com as digitais criado com sucesso!");
          }
          return true;
        }
        catch (Exception ex)
        {
          this.comunicadorObjetos.LogEventos.AdicionarExcecao("Ocorreram erros ao tentar realizar o backup\\exportação das digitais do leitor biométrico.", ex);
          return false;
        }
      }
      finally
      {
        usuarios = null;
        if (fGerenciadorBiometrico != null)
        {
          fGerenciadorBiometrico.AtualizaStatusEquipamento(true);
        }
        
        this.modoManutencaoBiometrica = false;
      }
    }


    /// <summary>
    /// Esta rotina cria um arquivo de exportação do leitor biométrico das informações dos usuários cadastrados.
    /// </summary>
    /// <param name="mostraTelaProgresso">Indica se a exportação é feita pela tela do gerenciador biométrico.</param>
    /// <returns>true caso o processo seja realizado com sucesso, false caso algum erro ocorra no processo.</returns>
    internal bool ExportarDigitaisCatraca(bool mostraTelaProgresso = true)
    {
      if (mostraTelaProgresso)
      {
        if (fGerenciadorBiometrico == null)
        {
          return false;
        }

        return (fGerenciadorBiometrico.ExportarDigitais());
      }
      else
      {
        FileStream arquivoExpDigitais;
        // The export without a screen always overwrites DigitaisExportadas.bin beside the
        // assembly.
        string arquivoPath = Util.PutSlash(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)) + BiometriaDefs.NOME_ARQUIVO_EXPORTACAO;
        arquivoExpDigitais = new FileStream(arquivoPath, FileMode.Create, FileAccess.Write);

        try
        {
          return CriarBackup(arquivoExpDigitais, true);
        }
        finally
        {
          // The stream is closed even if CriarBackup throws. The exception still propagates to the
          // caller.
          arquivoExpDigitais.Close();
        }
      }
    }


    /// <summary>
    /// Esta rotina restaura um arquivo de backup no leitor biométrico de determinado equipamento.
    /// </summary>
    /// <param name="fileName">Caminho completo do arquivo em disco.</param>
    /// <param name="cancelado">Indica se o usuário cancelou a restauração.</param>
    /// <returns>true caso o processo seja realizado com sucesso, false caso algum erro ocorra no processo.</returns>
    internal bool RestauraBKPDigitais(string fileName, out bool cancelado)
    {
      string arq="";
      cancelado = false;
      FileStream arquivoOrigem = null;
      UsuariosBio usuariosConversao;
      int numDigitaisCatraca;


      try
      {
        this.modoManutencaoBiometrica = true;

        //Ligar o modo Manutenção da Catraca
        int rc = this.biometric.OnOffBiometricReader(false);
        if (rc != 0)
        {
          return false;
        }

        // When the file cannot be opened, the exception reaches the outer catch.
        arquivoOrigem = new FileStream(fileName, FileMode.Open, FileAccess.Read);

        try
        {
          comunicadorObjetos.LogEventos.AdicionarInformacao(string.Format("Iniciando a restauração de digitais do equipamento {0}.", numSerie));

          //Carregar as informações do Equipamento
          if (this.CarregarInformacoesModuloBio(false) != 0)
          {
            return false;
          }

          this.fProgressoAtualizacao.SetInfoAtualizacao(0, "Verificando arquivo...");

          //Validar se o arquivo físico ainda existe e seu tamanho para leitura não é zero
          if (arquivoOrigem == null || (!File.Exists(arquivoOrigem.Name)) || (arquivoOrigem.Length == 0))
          {
            fProgressoAtualizacao.SetInfoAtualizacao("Arquivo inválido...");
            comunicadorObjetos.LogEventos.AdicionarErro(string.Format("O arquivo informado para o equipamento {0} esta inválido", numSerie));
            return false;
          }

          arq = arquivoOrigem.Name;

          fProgressoAtualizacao.SetInfoAtualizacao("Lendo dados do arquivo...");

          // Lista de usuarios que deverão ser carregados.
          usuariosConversao = new UsuariosBio();

          // Verificar se conseguiu carregar os usuários.
          if (!this.biometric.CarregarUsuariosArquivo(arquivoOrigem, usuariosConversao))
          {
            this.fProgressoAtualizacao.SetInfoAtualizacao("Erro ao ler os dados do arquivo.");
            return false;
          }

          // The loaded users take the reader's own enroll mode and template type, so the strategy
          // writes them in the reader's format rather than the file's.
          usuariosConversao.EnrollMode = usuariosBio.EnrollMode;
          usuariosConversao.TipoTemplate = usuariosBio.TipoTemplate;

          // Capacity is free slots times templates per user, plus the templates already enrolled,
          // since those are erased first. For example, 100 free slots times 2, plus 40 enrolled,
          // gives 240.
          numDigitaisCatraca = usuariosBio.QuantidadeDigitaisDisponiveis * usuariosBio.QuantidadeTemplateUsr + usuariosBio.QuantidadeTemplatesCadastardas;

          if (numDigitaisCatraca < usuariosConversao.QuantidadeTemplatesListaUsr)
          {
            this.fProgressoAtualizacao.SetInfoAtualizacao("A quantidade de template do arquivo de backup excede a capacidade do leitor.");
            return false;
          }

          // Confirmation is asked only when the reader already has users. An empty reader is
          // restored without asking.
          if (usuariosBio.QuantidadeUsuarios > 0)
          {
            fProgressoAtualizacao.SetInfoAtualizacao(0, "Apagando todas as digitais do leitor biométrico...");
            DialogResult result = this.fProgressoAtualizacao.ShowMessageBox("Todas as digitais cadastradas no equipamento serão substituídas pelas digitais do arquivo. Deseja continuar?", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            
            if (result == DialogResult.No)
            {
              fProgressoAtualizacao.SetInfoAtualizacao(0, "Ação de restaurar digitais cancelada.");
              cancelado=true;
              // A cancel still returns true. Callers must check cancelado to tell a cancel apart
              // from a completed restore.
              return true;
            }
            
            // Calling ApagarTodos(false, false) keeps this method's flag and reader state as they
            // are.
            if (!this.ApagarTodos(false, false))
            {
              return false;
            }
            usuariosBio.Clear();
          }
          
          fProgressoAtualizacao.ConfiguraProgresso(usuariosConversao.QuantidadeUsuarios, "Iniciando a restauração de digitais.");

          rc = this.biometric.RestauraBKPDigitais(usuariosConversao, fileName);
          if (rc != 0)
          {
            return false;
          }

          // This reload refreshes usuariosBio so the screen shows the restored users.
          rc = this.CarregarInformacoesModuloBio(false);
          if (rc != 0)
          {
            return false;
          }

          fProgressoAtualizacao.SetInfoAtualizacao(0, GerenciadorBiometricoDefs.MSG_RESTORE_OK);
          comunicadorObjetos.LogEventos.AdicionarInformacao(string.Format("A restauração de digitais do equipamento {0} foi realizada com sucesso.", numSerie));

          return true;
        }
        finally
        {
          arquivoOrigem.Close();
          arquivoOrigem = null;
        }
      }
      catch (Exception ex)
      {
        comunicadorObjetos.LogEventos.AdicionarExcecao(string.Format("Erro ao ler o arquivo de backup {0}", arq), ex);
        fProgressoAtualizacao.SetInfoAtualizacao("Erro ao ler o arquivo de backup.");
        return false;
      }
      finally
      {
        //Desligar o modo Manutenção da Catraca
        this.modoManutencaoBiometrica = false;
      }
    }

    /// <summary>
    /// Esta rotina atualiza o firmware do leitor biométrico de determinado equipamento.
    /// </summary>
    /// <param name="firmwareFileNamePath">Caminho completo do arquivo em disco.</param>
    /// <returns>true caso o processo seja realizado com sucesso, false caso algum erro ocorra no processo.</returns>
    internal bool AtualizaFirmwareLeitor(string firmwareFileNamePath)
    {
      string arq = "";
      try
      {
        this.modoManutencaoBiometrica = true;

        // A total of 0 is a placeholder until the file length is known.
        fProgressoAtualizacao.ConfiguraProgresso(0, "Iniciando a atualização do leitor.");

        //Ligar o modo Manutenção da Catraca
        int rc = this.biometric.OnOffBiometricReader(false);
        if (rc != 0)
        {
          return false;
        }

        // When the file cannot be opened, the exception reaches the outer catch. arq is never
        // assigned, so the log line shows an empty name.
        FileStream arquivoOrigem = new FileStream(firmwareFileNamePath, FileMode.Open, FileAccess.Read);

        try
        {
          comunicadorObjetos.LogEventos.AdicionarInformacao(string.Format("Iniciando a atualização de firmware do leitor biométrico do equipamento {0}.", numSerie));

          //Validar se o tamanho do arquivo para leitura não é zero
          if (arquivoOrigem.Length <= 0)
          {
            fProgressoAtualizacao.SetInfoAtualizacao(-1, "O arquivo informado esta inválido!");
            return false;
          }

          // The progress total assumes one step per TAMANHO_PC_DADOS (400) bytes, plus 2. For
          // example, a 40 000-byte file gives 102. The cast to int comes before the division, so
          // files over 2 GB overflow.
          fProgressoAtualizacao.ConfiguraProgresso((int)arquivoOrigem.Length / BiometriaDefs.TAMANHO_PC_DADOS + 2, "Atualizando leitor biométrico...");

          rc = this.biometric.AtualizaFirmware(arquivoOrigem);
          if (rc != 0)
          {
            return false;
          }
          else
          {
            comunicadorObjetos.LogEventos.AdicionarInformacao(string.Format("Leitor biométrico do equipamento {0} foi atualizado com sucesso.", numSerie));
            fProgressoAtualizacao.SetInfoAtualizacao(0, "Leitor atualizado com sucesso!");
          }
          return true;
        }
        finally
        {
          arquivoOrigem.Close();
          arquivoOrigem = null;
        }
      }
      catch (Exception ex)
      {
        comunicadorObjetos.LogEventos.AdicionarExcecao(string.Format("Ocorreram erros ao tentar atualizar o leitor biométrico. Arquivo: {0}", arq), ex);
        fProgressoAtualizacao.SetInfoAtualizacao("Erro ao atualizar o firmware do leitor biométrico.");
        return false;
      }
      finally
      {
        //Desligar o modo Manutenção da Catraca
        this.modoManutencaoBiometrica = false;
      }
    }

    /// <summary>
    /// Propriedade da lista de usuários cadastrados no leitor.
    /// </summary>
    internal UsuariosBio UsuariosBio
    {
      get { return this.usuariosBio; }
    }

    /// <summary>
    /// Propriedade do comunicador de objetos.
    /// </summary>
    internal ComunicadorObjetos ComunicadorObjetos
    {
      get { return this.comunicadorObjetos; }
    }

    /// <summary>
    /// Métodos de dispose. Não é para ser mexido.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }


    /// <summary>
    /// Método de dispose padrão.
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {
      // The managed references are released only on the first explicit dispose. Since disposed is
      // set even when disposing is false, a later explicit call will not unsubscribe.
      if (!this.disposed)
      {
        if (disposing)
        {
          this.protocolo.OnDesconecta -= new Brarerix.Net.DesconectaDelegate(this.TratarDesconexao);
          this.protocolo = null;
          this.comunicadorObjetos = null;
          this.usuariosBio = null;
          // biometric is null for an unsupported reader brand, which has nothing to finalize.
          this.biometric?.Finalizar();
          this.biometric = null;
        }
      }
      disposed = true;
    }

  }

}
