/*
 * Payment message type that adds nothing to pay; NodeReceiver deserializes and prints it.
 */
namespace RalneLio.CE.Server.Internet.Node.Define
{
    public class pay_success: pay
    {
    }
}
