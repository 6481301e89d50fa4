namespace RalneLio.CE.Server.Internet
{
    public partial class CityCaller
    {


    }
}
