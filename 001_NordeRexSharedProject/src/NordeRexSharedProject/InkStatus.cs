/*
 * Ink level states, from normal (0) to empty (2).
 */
namespace NordeRexSharedProject
{
    public enum InkStatus
    {
        Normal = 0,
        Low = 1,
        Empty = 2,
    }
}
