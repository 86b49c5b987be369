namespace IxroTia.Utilites.ProcessorFramework
{
    /// <summary>
    /// A processor that handles log output; calls on it are not logged verbosely by
    /// ExceptionHandlingProxy, so that logging does not log itself.
    /// </summary>
    public interface ILogProcessor
    {
    }
}
