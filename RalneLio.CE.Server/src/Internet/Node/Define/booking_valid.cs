/*
 * Booking message type that adds nothing to the inherited booking.
 */
namespace RalneLio.CE.Server.Internet.Node.Define
{
    public class booking_valid : booking
    {
    }
}
