/*
 * Supply colors. Each drum value is its toner value plus 4.
 */
namespace NordeRexSharedProject
{
    public enum SupplyColorTypes
    {
        Magenta = 0,
        Cyan = 1,
        Yellow = 2,
        Black = 3,
        DrumMagenta = 4,
        DrumCyan = 5,
        DrumYellow = 6,
        DrumBlack = 7,
    }
}
