// Stand-in for the host platform's SDK: the context of a user's session and the small value types around it.
namespace Kingdee.BOS
{
    /// <summary>
    /// 客户端类型
    /// </summary>
    public enum ClientType
    {
        Desktop,
        Html,
        Mobile
    }

    /// <summary>
    /// 组织信息
    /// </summary>
    public class OrganizationInfo
    {
        public long ID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// 会话上下文：客户端、当前组织与账套数据库
    /// </summary>
    public class Context
    {
        public ClientType ClientType { get; set; }
        public OrganizationInfo CurrentOrganizationInfo { get; set; }
        /// <summary>
        /// SQLite connection string of the account's database, read by QueryServiceHelper.
        /// </summary>
        public string ConnectionString { get; set; }
    }
}

namespace Kingdee.BOS.Util
{
    /// <summary>
    /// 多语言文本，这里只有一种语言
    /// </summary>
    public class LocaleValue
    {
        private readonly string value;

        public LocaleValue(string value)
        {
            this.value = value;
        }

        public override string ToString()
        {
            return this.value;
        }
    }
}
