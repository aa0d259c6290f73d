namespace Garveno.ProductionClient.Panels
{
    /// <summary>
    /// Print choices of a box list; the names are the Print command parameters.
    /// </summary>
    public enum MaterialsListCommand
    {
        BoxTags,
        QcTags,
    }
}
