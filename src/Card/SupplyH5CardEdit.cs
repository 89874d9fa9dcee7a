/*
 * Drives the H5 card as a bill plugin, showing three counts from Common.GetSupplyCardData and the
 * parent organization name in the title. jsonHttpData holds the latest counts: OnLoad seeds zeros,
 * then CustomEvents, OnTimerElapsed and Refresh replace it with fetched data and call SetCardData
 * to redraw. OnLoad also asks the client to fire a delayed HTTP custom event for the first real
 * fetch. The count and more links open the supply market browser in a new tab, while the refresh
 * button refetches at once.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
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
    /// H5的卡片插件
    /// </summary>
    [Description("供应商推荐H5卡片插件")]
    public class SupplyH5CardEdit : AbstractBillPlugIn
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
        /// 当前组织的名称
        /// </summary>
        private string orgName;

        /// <summary>
        /// 插件加载
        /// </summary>
        /// <param name="e">时间参数</param>
        public override void OnLoad(EventArgs e)
        {
            // Zeros let SetCardData render before the first fetch succeeds.
            jsonHttpData["recommend"] = 0;
            jsonHttpData["collection"] = 0;
            jsonHttpData["toContact"] = 0;
            this.SetCardData();
            // Cached for the organization-change check in OnTimerElapsed; the call also fills the
            // title.
            orgName = this.GetParentOrgName();
            // The refresh button gets its style key here at runtime.
            this.View.GetControl<Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel.Button>("FBtnRefresh").SetCustomPropertyValue("StyleKey", "kd-h5cardconsole-refreshbtn");
            this.SendCustomEventAction();
        }

        /// <summary>
        /// 初始化插件
        /// </summary>
        /// <param name="e">初始化时间参数</param>
        public override void OnBillInitialize(BillInitializeEventArgs e)
        {
            base.OnBillInitialize(e);
        }

        /// <summary>
        /// 定时任务通知数据
        /// </summary>
        /// <param name="e">时间参数</param>
        public override void OnTimerElapsed(EventArgs e)
        {
            string name = this.GetParentOrgName();
            // The first five ticks, while httpTime is 0 to 4, always fetch; afterwards a fetch
            // happens only when the organization name changes, for example when the sixth tick
            // sees a different name.
            if (this.httpTime < 5 || this.orgName != name)
            {
                this.orgName = name;

                // Runs on a worker, so the redraw below on the same tick may still show the old
                // values until a later tick.
                MainWorker.QuequeTask(this.Context, delegate ()
                {
                    this.GetHttpData();
                },
                  delegate (AsynResult result)
                  {
                      // Errors and unsuccessful results are only logged; the previous data stays.
                      if (result.Exception != null)
                      {
                          Logger.Error("SCM", "Kingdee.K3.SCM.PurSupply.Business.PlugIn.SupplyH5CardEdit,OnTimerElapsed", result.Exception);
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
            // Refresh is handled apart from the browser links and returns before any form opens.
            if (e.Key.ToUpperInvariant() == "FBTNREFRESH")
            {
                this.Refresh();
                return;
            }

            // Keys not matched below fall back to RequisitionList.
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
            // The target type travels as its enum name, for example ContactCard for the add-count
            // link.
            par.CustomParams.Add("toType", toType.ToString());
            this.View.ShowForm(par);
        }

        /// <summary>
        /// 自定义事件
        /// </summary>
        /// <param name="e">自定义事件参数</param>
        public override void CustomEvents(CustomEventsArgs e)
        {
            // Only the HTTP key triggers the fetch and redraw, done synchronously here.
            if (e.Key.ToUpper() == "HTTP")
            {
                this.GetHttpData();
                this.SetCardData();
            }
            base.CustomEvents(e);
        }

        /// <summary>
        /// 发送自定义事件，刷新卡片
        /// </summary>
        public void SendCustomEventAction()
        {
            // The client is asked to raise the HTTP custom event after a delay of 8000, carrying a
            // data object with do set to true; CustomEvents picks it up by that key.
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
        /// 获取Http数据
        /// </summary>
        private void GetHttpData()
        {
            // A null result keeps the previous counts.
            JSONObject json = Common.GetSupplyCardData(Context);
            if (json != null)
            {
                jsonHttpData = json;
            }
        }

        /// <summary>
        /// 刷新卡片数据
        /// </summary>
        private void Refresh()
        {
            // Called only to refresh the title control.
            this.GetParentOrgName();
            // Unlike the timer path, this fetch runs on the calling thread, and the card is
            // redrawn only when data is returned.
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
            // The same localized suffix follows each count, so a collection value of 7 shows as 7
            // plus that suffix.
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
            DynamicObject userInfo = Common.GetParentOrgUser(this.Context);
            string orgName = userInfo["Name"].ToString();
            // The name is written into the title and also returned for comparison with the cached
            // orgName.
            this.View.GetControl("FTitleAcctName").SetCustomPropertyValue("value", orgName);
            return orgName;
        }
    }
}
