/*
 * Empty class; NodeReceiver recognizes pos_connected by its title string, not through this type.
 */
namespace RalneLio.CE.Server.Internet.Node.Define
{
    public class pos_connected
    {
    }
}
