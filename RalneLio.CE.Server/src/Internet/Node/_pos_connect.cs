/*
 * Fields for the POS connect handshake; NodeReceiver builds its payload by hand, using only r_id
 * and onlineToken.
 */
using System;
namespace RalneLio.CE.Server.Internet.Node
{
    public class _pos_connect
    {
        public long r_id;
        public string onlineToken;
        public DateTime? takeout;
        public DateTime? booking;
        public DateTime? eating;
        public DateTime? pay;
        public DateTime? checkout;
    }
}
