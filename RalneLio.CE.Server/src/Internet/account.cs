/*
 * Declares the login call to the center host and its result shape: a token, the account, and the
 * restaurants tied to that account. Setting.Manager.Save takes one of these restaurants and stores
 * its id, name, host and push values as settings.
 */
using System;
using System.Collections.Generic;

namespace RalneLio.CE.Server.Internet
{
    public partial class CenterCaller
    {
        public class account
        {
            public class login_result : R
            {
                public string al_token;
                public Center.Account account;

                public List<Restaurant> restaurants;

                public class Restaurant
                {
                    public long id;
                    public string name;
                    public string logo;

                    public byte state;
                    public DateTime expire;

                    public long adminId;
                    /// <summary>
                    /// Saved as Setting.NodeHost, while push is saved as Setting.PushHost.
                    /// </summary>
                    public string host;
                    public string push;

                    public long role;
                    /// <summary>
                    /// A list of short codes held per restaurant next to its role.
                    /// </summary>
                    public List<short> power;
                }
            }

            /// <summary>
            /// Credentials are escaped, so an account or password may hold &amp;, = or +.
            /// </summary>
            public static CenterCaller.account.login_result login(string account, string password)
            {
                return Caller.Request<login_result>("/1.2/account/login.json", "account=" + Uri.EscapeDataString(account) + "&password=" + Uri.EscapeDataString(password));
            }
        }
    }
}
