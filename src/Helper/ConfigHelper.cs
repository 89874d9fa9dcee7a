using System.IO;
using System.Text.Json;

namespace Kingdee.K3.SCM.PurSupply.Business.PlugIn.Helper
{
    /// <summary>
    /// 供需集市的接口与页面地址，读自插件旁的 SupplyMarketConfig.json
    /// </summary>
    public class ConfigHelper
    {
        private static readonly object locker = new object();
        private static ConfigHelper configHelper;

        /// <summary>
        /// 获取令牌的接口
        /// </summary>
        public string TokenAPIUrl { get; set; }
        /// <summary>
        /// 卡片数据的接口，{0} 令牌
        /// </summary>
        public string CardDataAPIUrl { get; set; }
        /// <summary>
        /// 提交物料、推荐供应商的接口，{0} 令牌
        /// </summary>
        public string ParticipleAPIUrl { get; set; }
        /// <summary>
        /// 供应商推荐页面，{0} mainId，{1} searchId，{2} 页面类型，{3} 令牌
        /// </summary>
        public string SupplyMarketUrlIndex { get; set; }
        /// <summary>
        /// 采购需求列表页面，{0} 页面类型，{1} 令牌
        /// </summary>
        public string SupplyMarketMsgUrl { get; set; }
        /// <summary>
        /// 供应信息维护页面，{0} 页面类型，{1} 令牌
        /// </summary>
        public string SupplyInfoUrl { get; set; }

        /// <summary>
        /// 获取唯一的配置，首次调用时读取配置文件
        /// </summary>
        public static ConfigHelper GetConfigHelper()
        {
            lock (locker)
            {
                if (configHelper == null)
                {
                    string path = Path.Combine(Path.GetDirectoryName(typeof(ConfigHelper).Assembly.Location), "SupplyMarketConfig.json");
                    configHelper = JsonSerializer.Deserialize<ConfigHelper>(File.ReadAllText(path));
                }
                return configHelper;
            }
        }
    }
}
