namespace IxroTia.Utilites
{
    /// <summary>
    /// Supplies the folder logs are written to; the highest Priority wins.
    /// </summary>
    public interface ILogPathProvider
    {
        string LogPath { get; }
        int Priority { get; }
    }
}
