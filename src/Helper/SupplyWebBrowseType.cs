namespace Kingdee.K3.SCM.PurSupply.Business.PlugIn.Helper
{
    /// <summary>
    /// 供需集市页面类型枚举
    /// </summary>
    public enum SupplyWebBrowseType
    {
        /// <summary>
        /// Member names are parsed from the open parameter and written into page addresses, so
        /// renaming one changes both.
        /// </summary>
        RequisitionList,//物料需求列表
        MaterialList,//物料供货列表
        ContactCard,//联系我
        CollectionCard,//收藏我
        RecommendCard,//推荐卡
        MaintainCard//供应信息维护
    }
}
