/*
 * Lists the eight kinds an item can report through its read-only ItemType property.
 */
namespace ch.AlraBex.Xms.Client.Moniturbine
{
    public enum MoniturbineItemType
    {
        Shaft,
        Stage,
        Probe,
        Blade,
        Bearing,
        Accelerometer,
        Readout,
        Label
    }
}
