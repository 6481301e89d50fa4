/*
 * Plain holder for one row of the Setting table, with one property per column.
 */
using System;

namespace RalneLio.CE.Server.Business.Core.Setting
{
    public class SettingEntity
    {
        public string Setting_Type { get; set; }
        public string Setting_Key { get; set; }
        public string Setting_Value { get; set; }
        public DateTime Setting_Updated { get; set; }
    }
}
