/*
 * Declares what every item exposes: its kind, a numeric identifier, a settable selection flag and
 * an attached object.
 */
namespace ch.AlraBex.Xms.Client.Moniturbine
{
    public interface MoniturbineItem
    {
        bool Selected { get; set; }
        object Tag { get; set; }
        MoniturbineItemType ItemType { get; }
        long Id { get; }
    }
}
