
/*
 * Declares a parameterless, void callback type visible only inside this assembly.
 */
namespace Teste_Comunicador
{
    internal delegate void AtualizaListaDelegate();
}
