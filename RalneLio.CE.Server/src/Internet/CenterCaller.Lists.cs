using RalneLio.CE.Server.Business.Core.Setting;

namespace RalneLio.CE.Server.Internet
{
    public partial class CenterCaller
    {
    }
}
