namespace IxroTia.Utilites
{
    /// <summary>
    /// One named value of a registry key, as RegistryNode holds them.
    /// </summary>
    public class RegistryKeyValue
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }
}
