using System.ServiceProcess;

namespace IxroTia.Utilites
{
    public interface IServiceUtil
    {
        bool GetIsRunning(string displayName);
        void Start(string displayName);
        void Stop(string displayName);
        bool IsInstalled(string displayName);
        void Uninstall(string displayName);
        void Install(string serviceExecutablePath, string displayName);
        ServiceStartMode GetStartMode(string displayName);
    }
}
