/*
 * Printer kinds; PrinterManager.Create accepts ESC_POS and throws for anything else.
 */
namespace RalneLio.CE.Server.Print
{
    public enum PrinterType
    {
        ESC_POS
    }
}
