namespace IxroTia.Utilites
{
    /// <summary>
    /// Work that RunAtStartupHelper finds and runs once at start, lower Priority first.
    /// </summary>
    public interface IRunAtStartup
    {
        void Execute();
        int Priority { get; }
        bool Asynchronous { get; }
    }
}
