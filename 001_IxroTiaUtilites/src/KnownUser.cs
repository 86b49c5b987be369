/*
 * Exposes fixed display names of the built-in Windows service accounts as read-only string
 * properties.
 */
namespace IxroTia.Utilites
{
    //User names for service account startup
    public static class KnownUser
    {
        public static string LocalServiceUserName { get { return "Local Service"; } }

        public static string LocalSystemUserName { get { return "Local System"; } }

        public static string NetworkServiceUserName { get { return "Network Service"; } }
    }
}
