/*
 * Exposes the base result R under the lowercase names result and error, and passes each
 * constructor straight to its matching base constructor.
 */
namespace RalneLio.CE.Result
{
    public class RApi:R
    {
        /// <summary>
        /// result and error store nothing of their own; they read and write the inherited Code and
        /// Message.
        /// </summary>
        public RCode result { get { return Code; } set { Code = value; } }
        public string error { get { return Message; } set { Message = value; } }
        public RApi() : base() { }
        public RApi(string error)
            : base(error)
        {
        }
        public RApi(CeException e)
            : base(e)
        {
        }
        public RApi(System.Exception e)
            : base(e)
        {
        }
        public RApi(int rCode, string rError)
            : base(rCode, rError)
        {
        }
        public RApi(RCode rCode, string rError)
            : base(rCode, rError)
        {
        }
    }
}
