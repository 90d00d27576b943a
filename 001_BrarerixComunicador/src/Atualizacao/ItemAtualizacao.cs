namespace Brarerix.Comunicador
{
    /// <summary>One row of the update window: the item, its message and its status.</summary>
    class ItemAtualizacao
    {
        internal string NomeItem { get; set; }
        internal string Mensagem { get; set; }
        internal StatusAtualizacao StatusAtualizacao { get; set; }
    }
}
