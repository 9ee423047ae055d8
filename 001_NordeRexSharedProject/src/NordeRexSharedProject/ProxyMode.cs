/*
 * Proxy setting modes: none (0), automatic (1) or manual (2).
 */
namespace NordeRexSharedProject
{
    public enum ProxyMode
    {
        PM_NONE = 0,
        PM_AUTO = 1,
        PM_MANUAL = 2,
    }
}
