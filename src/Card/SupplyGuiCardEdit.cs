/*
 * Shows a card with three counts (recommend, collection and toContact) read from
 * Common.GetSupplyCardData, plus the parent organization name in the title control. The
 * jsonHttpData field is the shared state: OnLoad seeds it with zeros, and CustomEvents,
 * OnTimerElapsed and Refresh replace it with fetched data and redraw the links through
 * SetCardData. OnLoad also asks the client for a delayed HTTP custom event, which triggers the
 * first real fetch. Clicking a count or the more link opens the supply market browser in a new
 * tab, with a toType chosen from the clicked key.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.JSON;
using Kingdee.BOS.KDThread;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.K3.SCM.PurSupply.Business.PlugIn.Helper;
using System;
using System.ComponentModel;

namespace Kingdee.K3.SCM.PurSupply.Business.PlugIn.Card
{
    /// <summary>
    /// 描述
    /// Gui卡片插件
    /// </summary>
    [Description("供应商推荐卡片Gui插件")]
    public class SupplyGuiCardEdit : AbstractDynamicFormPlugIn
    {
        /// <summary>
        /// Http请求的json对象
        /// </summary>
        private JSONObject jsonHttpData = new JSONObject();
        /// <summary>
        /// HTTP请求的次数
        /// </summary>
        private int httpTime;
        /// <summary>
        /// 组织的名称
        /// </summary>
        private string orgName;

        /// <summary>
        /// 插件加载
        /// </summary>
        /// <param name="e">时间参数</param>
        public override void OnLoad(EventArgs e)
        {
            // Seeded with zeros so SetCardData can render each link as 0 plus the suffix before
            // any fetch succeeds.
            jsonHttpData["recommend"] = 0;
            jsonHttpData["collection"] = 0;
            jsonHttpData["toContact"] = 0;
            this.SetCardData();

            // Cached so OnTimerElapsed can detect a change of parent organization; the call also
            // writes the name into the title.
            orgName = this.GetParentOrgName();

            // Schedules the client-side HTTP custom event; when it arrives, CustomEvents fetches
            // and redraws.
            this.SendCustomEventAction();

            base.OnLoad(e);
        }

        /// <summary>
        /// 插件初始化
        /// </summary>
        /// <param name="e">初始化时间参数</param>
        public override void OnInitialize(InitializeEventArgs e)
        {
            // Applies icon sources, font sizes and horizontal alignment to the card controls
            // before base initialization.
            this.View.GetControl("FImgMoney").SetCustomPropertyValue("SourceUrl", "images/biz/default/MainConsole/H5CardLayout/ic_money.png");
            this.View.GetControl("FImgUser").SetCustomPropertyValue("SourceUrl", "images/biz/default/MainConsole/H5CardLayout/ic_user.png");
            this.View.GetControl("FImgNotes").SetCustomPropertyValue("SourceUrl", "images/biz/default/MainConsole/H5CardLayout/ic_notes.png");

            this.View.GetControl("FLinkMore").SetCustomPropertyValue("FontSize", 12);
            this.View.GetControl("FLinkRecommendCount").SetCustomPropertyValue("FontSize", 14);
            this.View.GetControl("FLinkLookCount").SetCustomPropertyValue("FontSize", 14);
            this.View.GetControl("FLinkAddCount").SetCustomPropertyValue("FontSize", 14);

            this.View.GetControl("FLinkRecommendCount").SetCustomPropertyValue("HAlignment", 2);
            this.View.GetControl("FLinkLookCount").SetCustomPropertyValue("HAlignment", 2);
            this.View.GetControl("FLinkAddCount").SetCustomPropertyValue("HAlignment", 2); 
            base.OnInitialize(e);
        }

        /// <summary>
        /// 自定义事件实现
        /// </summary>
        /// <param name="e">事件参数</param>
        public override void CustomEvents(CustomEventsArgs e)
        {
            // Only the HTTP key, compared case-insensitively, triggers a synchronous fetch and
            // redraw; other keys go straight to the base handler.
            if (e.Key.ToUpper() == "HTTP")
            {
                this.GetHttpData();
                this.SetCardData();
            }
            base.CustomEvents(e);
        }

        /// <summary>
        /// 定时任务
        /// </summary>
        /// <param name="e">事件参数</param>
        public override void OnTimerElapsed(EventArgs e)
        {
            string name = this.GetParentOrgName();
            // httpTime starts at 0 and grows by one every tick, so the first five ticks (0 to 4)
            // always fetch; from the sixth tick, where httpTime is 5, a fetch happens only if the
            // organization name differs from the cached one.
            if (this.httpTime < 5 || this.orgName != name)
            {
                this.orgName = name;

                // The fetch runs on a worker and replaces jsonHttpData when it completes, so the
                // SetCardData call below on this tick may still draw the previous values; the new
                // ones show on a later tick or event.
                MainWorker.QuequeTask(this.Context, delegate ()
                {
                    this.GetHttpData();
                },
               delegate (AsynResult result)
               {
                   // Failures are only logged; jsonHttpData keeps its previous contents.
                   if (result.Exception != null)
                   {
                       Logger.Error("SCM", "Kingdee.K3.SCM.PurSupply.Business.PlugIn.SupplyGuiCardEdit,OnTimerElapsed", result.Exception);
                   }
                   else
                   {
                       if (!result.Success)
                       {
                           Logger.Info("SCM", result.Message);
                       }
                   }
               });

            }
            if (!string.IsNullOrEmpty(this.jsonHttpData.ToString()))
            {
                this.SetCardData();
            }
            this.httpTime++;
        }

        /// <summary>
        /// 按钮点击事件
        /// </summary>
        /// <param name="e">事件参数</param>
        public override void ButtonClick(ButtonClickEventArgs e)
        {
            if (e.Key.ToUpperInvariant() == "FLIINKREFRESH")
            {
                this.Refresh();
                return;
            }

            // Any key not matched below keeps RequisitionList as the target type.
            SupplyWebBrowseType toType = SupplyWebBrowseType.RequisitionList;
            switch (e.Key.ToUpperInvariant())
            {
                case "FLINKRECOMMENDCOUNT":
                    toType = SupplyWebBrowseType.RecommendCard;
                    break;

                case "FLINKLOOKCOUNT":
                    toType = SupplyWebBrowseType.CollectionCard;
                    break;

                case "FLINKADDCOUNT":
                    toType = SupplyWebBrowseType.ContactCard;
                    break;

                case "FLINKMORE":
                    toType = SupplyWebBrowseType.MaintainCard;
                    break;
            }

            DynamicFormShowParameter par = new DynamicFormShowParameter();
            par.OpenStyle.ShowType = ShowType.MainNewTabPage;
            par.FormId = "PUR_SupplyMarketBrowser";
            par.CustomParams.Add("toType", toType.ToString());
            this.View.ShowForm(par);
        }

        /// <summary>
        /// 发送自定义事件,刷新卡片
        /// </summary>
        public void SendCustomEventAction()
        {
            // The payload names the HTTP key and the CustomEvents event, with a delay of 8000 and
            // a data object whose do flag is true; CustomEvents handles the HTTP key it carries.
            JSONObject data = new JSONObject();
            data["key"] = "HTTP";
            data["eventName"] = "CustomEvents";
            data["delay"] = "8000";
            JSONObject doD = new JSONObject();
            doD["do"] = true;
            data["data"] = doD;
            this.View.AddAction("fireCustomRequest", data);
        }

        /// <summary>
        ///  获取Http数据
        /// </summary>
        private void GetHttpData()
        {
            // A null result leaves the previous data in place, so the card keeps showing the last
            // counts or the seeded zeros.
            JSONObject json = Common.GetSupplyCardData(Context);
            if (json != null) {
                jsonHttpData = json;
            }
        }

        /// <summary>
        /// 刷新卡片数据
        /// </summary>
        private void Refresh()
        {
            // Called for its side effect of refreshing the title.
            this.GetParentOrgName();

            // Fetches on the calling thread and redraws only when data comes back; a null result
            // leaves the card unchanged.
            JSONObject jsonData = Common.GetSupplyCardData(Context);
            if (jsonData != null)
            {
                jsonHttpData = jsonData;
                SetCardData();
            }
        }

        /// <summary>
        /// 根据推荐的数据设置菜单表
        /// </summary>
        private void SetCardData()
        {
            // Each count is concatenated with one localized suffix; for example, a recommend value
            // of 3 shows as 3 followed by that suffix.
            string text = ResManager.LoadKDString("次   >", "00444737030009046", SubSystemType.SCM);
            this.View.GetControl("FLinkRecommendCount").Text = jsonHttpData["recommend"] + text;
            this.View.GetControl("FLinkLookCount").Text = jsonHttpData["collection"] + text;
            this.View.GetControl("FLinkAddCount").Text = jsonHttpData["toContact"] + text;
        }

        /// <summary>
        /// 获取父类型的组织
        /// </summary>
        /// <returns>父类型的组织名</returns>
        private string GetParentOrgName()
        {
            // Both the title and the returned name come from the Name field of the parent
            // organization user object.
            DynamicObject userInfo = Common.GetParentOrgUser(this.Context);
            string orgName = userInfo["Name"].ToString();
            this.View.GetControl("FTitleAcctName").SetCustomPropertyValue("value", orgName);
            return orgName;
        }
    }
}
