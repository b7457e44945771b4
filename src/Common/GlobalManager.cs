using System.Configuration;

namespace DALMELIO.Model.Common
{
    /// <summary>
    /// 全局管理
    /// </summary>
    public static class GlobalManager
    {
        /// <summary>
        /// 程序参数
        /// </summary>
        public static ParamManager ParamM { get; set; } = new ParamManager();
    }

    /// <summary>
    /// 程序参数（读取程序 .config 文件的 appSettings）
    /// </summary>
    public class ParamManager
    {
        /// <summary>
        /// 参数值，未配置时返回默认值
        /// </summary>
        public string this[string name, string defaultValue]
        {
            get
            {
                return ConfigurationManager.AppSettings[name] ?? defaultValue;
            }
        }
    }
}
