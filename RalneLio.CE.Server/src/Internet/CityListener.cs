/*
 * Declares an empty CityListener class with no members.
 */
using Newtonsoft.Json;

namespace RalneLio.CE.Server.Internet
{
    public class CityListener
    {
    }
}
