/*
 * Lists three service states: unregistered, unauthorized, or registered.
 */
namespace IxriLor.MeteorPlugin
{
    public enum MeteorServiceState
    {
        Unregistered,
        Unauthorized,
        Registered
    }
}
