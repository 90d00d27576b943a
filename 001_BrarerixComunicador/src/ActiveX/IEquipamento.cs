/*
 * Per-terminal operations exposed to COM hosts: connection with a password, file updates,
 * fingerprint management and export, reading and setting the clock, access replies and manual
 * release, record collection with an optional date range, and formatting. Every method returns an
 * int, and date and time are passed as separate int parts. C# compiles optional defaults into
 * callers, so changing a default needs those callers rebuilt.
 */
namespace Brarerix.Comunicador.ActiveX
{
    public interface IEquipamento
    {
        string Ip { get; }
        int Porta { get; }
        string NumeroEquipamento { get; }
        StatusEquipamento Status { get; }
        int Conectar(string senhaComunicacao);
        int Desconectar();
        int AtualizarEquipamento(string caminhoArquivo, bool mostraTelaProgresso = true);
        int GerenciadorBiometrico();
        int ExportarDigitais(bool mostraTelaProgresso = true);
        int AjustarDataHora(int dia, int mes, int ano, int hora, int minuto, int segundo);
        int ObterDataHora(out int dia, out int mes, out int ano, out int hora, out int minuto, out int segundo);
        int ResponderSolicitacaoAcesso(int acaoAcesso, int exigeBiometria, string textolinha1, string textolinha2, int tempoLiberacao);
        int ColetarRegistros(string localArmazenamentoArquivo, string nomeArquivo, bool exibeFormulario = true);
        int RecuperarRegistros(string localArmazenamentoArquivo, string nomeArquivo, 
                                int anoInicial, int mesInicial, int diaInicial, 
                                int anoFinal, int mesFinal, int diaFinal, bool exibeFormulario = true);
        int GerarEspelhoMT(string localArmazenamentoArquivo, bool exibeFormulario);
        int LiberarAcesso(int acaoAcesso, string textolinha1, string textolinha2, int tempoLiberacao);
        int FormatarEquipamento();
    }
}
