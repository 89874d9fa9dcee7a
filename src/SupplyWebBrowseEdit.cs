/*
 * Hosts an embedded supply-demand market web page inside a dynamic form. OnInitialize reads the
 * open parameters into fields, parses the page type and sets a localized form title for that
 * type's group. AfterBindData then fetches a market token, fills the configured URL template for
 * the same group and points the FPanelWebBrowse control at the result. AfterBindData depends on
 * the fields that OnInitialize fills, so the two must run in that order.
 */
using System;
using System.ComponentModel;
using Kingdee.BOS;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Util;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.K3.SCM.PurSupply.Business.PlugIn.Helper;

namespace Kingdee.K3.SCM.PurSupply.Business.PlugIn
{
    /// <summary>
    /// 供应商推荐表单业务插件
    /// </summary>
    [Description("供应商推荐表单业务插件")]
    public class SupplyWebBrowseEdit : AbstractDynamicFormPlugIn
    {
        private string mainId;
        private string searchId;
        /// <summary>
        /// Set in OnInitialize and read in AfterBindData to choose both the title and the URL
        /// template.
        /// </summary>
        private SupplyWebBrowseType toType;
        private string sourceUrl;
        /// <summary>
        /// Filled in AfterBindData and embedded in the page URL.
        /// </summary>
        private string token;

        /// <summary>
        /// 重写基类的初始化数据方法
        /// </summary>
        /// <param name="e"></param>
        public override void OnInitialize(InitializeEventArgs e)
        {
            View.GetControl("FPanelWebBrowse").SetCustomPropertyValue("AutoScroll", true);
            string formTitle = "";
            // Only toType is required. If it is absent, the method returns before the title or the
            // base initialization is set, and toType keeps its default value.
            if (View.OpenParameter.GetCustomParameter("toType") == null)
            {
                View.ShowMessage(ResManager.LoadKDString("参数异常！", "00444737030009045", SubSystemType.SCM), MessageBoxType.Notice);
                return;
            }
            // A missing parameter becomes an empty string, so the URL formatting later gets an
            // empty segment instead of null.
            mainId = Convert.ToString(View.OpenParameter.GetCustomParameter("mainId") ?? string.Empty);
            searchId = Convert.ToString(View.OpenParameter.GetCustomParameter("searchId") ?? string.Empty);
            // The parse ignores case, so "materiallist" yields MaterialList. A numeric string also
            // parses, for example "5" yields MaintainCard, while "9" yields an undefined value
            // that reaches the default branch. An unknown name throws.
            toType = (SupplyWebBrowseType)Enum.Parse(typeof(SupplyWebBrowseType),View.OpenParameter.GetCustomParameter("toType").ToString(),true);
            switch (toType)
            {
                case SupplyWebBrowseType.RequisitionList:
                case SupplyWebBrowseType.MaterialList:
                    formTitle = ResManager.LoadKDString("供需集市-供应商推荐", "00444737030009048", SubSystemType.SCM);
                    break;

                case SupplyWebBrowseType.ContactCard:
                case SupplyWebBrowseType.CollectionCard:
                case SupplyWebBrowseType.RecommendCard:
                    formTitle = ResManager.LoadKDString("供需集市-采购需求列表", "00444737030009067", SubSystemType.SCM);
                    break;

                case SupplyWebBrowseType.MaintainCard:
                    formTitle = ResManager.LoadKDString("供需集市-供应信息维护", "00444737030009066", SubSystemType.SCM);
                    break;

                // An undefined numeric type leaves the form title unchanged and skips the base
                // initialization.
                default:
                    return;
            }
            LocaleValue formTitleLocalValue = new LocaleValue(formTitle);
            View.SetFormTitle(formTitleLocalValue);
            base.OnInitialize(e);
        }

        /// <summary>
        /// 数据绑定完成事件
        /// </summary>
        /// <param name="e"></param>
        public override void AfterBindData(EventArgs e)
        {
            View.GetControl("FPanelWebBrowse").SetCustomPropertyValue("AutoScroll", true);
            try
            {
                token = Common.GetSupplyMarketToken(this.Context);
            }
            catch (Exception ex)
            {
                // If the token cannot be obtained, the exception message is shown and the browser
                // source is never set.
                View.ShowMessage(ex.Message, MessageBoxType.Notice);
                return;
            } 
            switch (toType)
            {
                case SupplyWebBrowseType.RequisitionList:
                case SupplyWebBrowseType.MaterialList:
                    // The template takes four placeholders: {0} mainId, {1} searchId, {2} the enum
                    // name and {3} the token.
                    sourceUrl = string.Format(ConfigHelper.GetConfigHelper().SupplyMarketUrlIndex, mainId, searchId, toType.ToString(), token);
                    break;

                case SupplyWebBrowseType.ContactCard:
                case SupplyWebBrowseType.CollectionCard:
                case SupplyWebBrowseType.RecommendCard:
                    // The message and maintenance templates take only the enum name as {0} and the
                    // token as {1}.
                    sourceUrl = string.Format(ConfigHelper.GetConfigHelper().SupplyMarketMsgUrl, toType.ToString(), token);
                    break;

                case SupplyWebBrowseType.MaintainCard:
                    sourceUrl = string.Format(ConfigHelper.GetConfigHelper().SupplyInfoUrl, toType.ToString(), token);
                    break;

                default:
                    View.ShowMessage(ResManager.LoadKDString("参数异常！", "00444737030009045", SubSystemType.SCM), MessageBoxType.Notice);
                    return;
            }

            var webBrowse = View.GetControl("FPanelWebBrowse");
            webBrowse.SetCustomPropertyValue("Source", sourceUrl);
            webBrowse.SetCustomPropertyValue("IsSetBrowseVisible", true);
            webBrowse.SetCustomPropertyValue("Allowfullscreen", true);
            // The StartTime method is invoked only for clients that are neither Html nor Mobile.
            if (View.Context.ClientType != ClientType.Html && View.Context.ClientType != ClientType.Mobile)
            {
                webBrowse.InvokeControlMethod("StartTime", 1);
            }            
            View.AddAction("notShowMainFormHolder", true);

        }
    }
}
