namespace IxroTia.Utilites
{
    /// <summary>
    /// One named, typed part of a method pattern.
    /// </summary>
    public interface IMethodPart
    {
        string Name { get; }
        string Type { get; }
    }
}
