/*
 * Declares a sink that accepts session log XML and can write what it holds to a named file.
 */
namespace IxriLor.MeteorPlugin
{
    public interface ISessionLogWriter
    {
        void WriteXml(string xml);

        void WriteToFile(string fileName);
    }
}
