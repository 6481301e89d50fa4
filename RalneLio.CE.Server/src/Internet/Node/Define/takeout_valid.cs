/*
 * Takeout message type that adds nothing to takeout; NodeReceiver deserializes and prints it.
 */
namespace RalneLio.CE.Server.Internet.Node.Define
{
    public class takeout_valid : takeout
    {
    }
}
