/*
 * Enumerations for paper orientation, color mode and a print task's outcome status.
 */
namespace Garveno.DesktopAssistant
{
    public enum PaperOrientation
    {
        Portrait,
        Landscape,
    }

    public enum PrintColorType
    {
        BlackAndWhite,
        Color,
    }

    public enum PrintTaskStatus
    {
        Standby,
        Succeeded,
        Failed,
        Cancelled,
    }
}
