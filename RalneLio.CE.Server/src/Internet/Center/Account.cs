/*
 * Data shape for a center-side account, carried as the account field of the login result. It holds
 * contact and profile strings, the creation time, byte-backed enums for sign-up source, role and
 * state, and nullable birthday, entry date and parent id where a value may be absent.
 */
using System;
using System.Linq;

namespace RalneLio.CE.Server.Internet.Center
{
    public class Account
    {
        public long id { get; set; }
        public string code { get; set; }
        public string email { get; set; }
        public string phone { get; set; }
        public string name { get; set; }
        public string qq { get; set; }
        public string wechat { get; set; }
        public string address { get; set; }
        public string avatar { get; set; }
        public string remark { get; set; }
        public DateTime created { get; set; }

        public From from { get; set; }
        public Type type { get; set; }
        public State state { get; set; }

        public DateTime? birthday { get; set; }
        public string regAddress { get; set; }
        public string contact { get; set; }
        public string contactPhone { get; set; }
        public string identity { get; set; }
        public DateTime? entry { get; set; }

        public string duty { get; set; }
        public string department { get; set; }
        public long? parentId { get; set; }
        public bool only { get; set; }

        /// <summary>
        /// No member has the value 4 or 5; such a byte still casts to From but matches no name.
        /// </summary>
        public enum From : byte 
        {
            RalvetiaWebsite = 0,
            Coupon = 1,
            RalvetiaAndroid = 2,
            RalvetiaIOS = 3,

            VcmWebsite = 6,
            VcmH5 = 7,
            VcmAndroid = 8,
            VcmIOS = 9
        }

        public enum Type : byte
        {
            Admin = 0,
            Employee = 1,
        }

        public enum State : byte
        {
            /// <summary>
            /// 正常
            /// </summary>
            Normal = 0,
            /// <summary>
            /// 冻结
            /// </summary>
            Froze = 1,
        }
    }

}
