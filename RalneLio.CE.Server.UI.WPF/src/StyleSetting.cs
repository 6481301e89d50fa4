/*
 * Keeps the silent-start flag as the presence of an empty min.style file in the program directory:
 * reading tests for the file, true writes it, false deletes it.
 */
using System.IO;

namespace RalneLio.CE.Server.UI.WPF
{
    /// <summary>
    /// 界面设置，以程序目录下的标记文件保存
    /// </summary>
    public static class StyleSetting
    {
        static readonly string StartMinWindowFile = FileManager.BaseDirectory + "min.style";

        /// <summary>
        /// 静默启动
        /// </summary>
        public static bool StartMinWindow
        {
            get { return File.Exists(StartMinWindowFile); }
            set
            {
                if (value) File.WriteAllText(StartMinWindowFile, string.Empty);
                else File.Delete(StartMinWindowFile);
            }
        }
    }
}
