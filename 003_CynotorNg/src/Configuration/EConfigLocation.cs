/*
 * Six configuration locations: root, machines and applications, each in an HKEY and a SYSTEM form.
 */
namespace Cynotor.Ng.Configuration
{
    public enum EConfigLocation
    {
        HKEY_ROOT,
        HKEY_MACHINES,
        HKEY_APPLICATIONS,
        SYSTEM_ROOT,
        SYSTEM_MACHINES,
        SYSTEM_APPLICATIONS
    }
}
