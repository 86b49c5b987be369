namespace IxroTia.Utilites
{
    /// <summary>
    /// Marks an exception whose message may be shown to a client as it is.
    /// </summary>
    public interface IExceptionForClient
    {
    }
}
