/*
 * Enumerates message kinds; None is declared first, so it is the default value 0.
 */
namespace Brarerix.LogEventos
{
    public enum TipoMensagem
    {
        None,
        Info,
        Alerta,
        Erro,
        Excecao
    }
}
