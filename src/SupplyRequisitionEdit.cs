/*
 * Handles an entry toolbar click on a bill form. It collects up to ten selected rows of the
 * FEntity grid and checks that each has a material and a positive required quantity. It then posts
 * their name, specification, unit, quantity and arrival date as JSON to the supply-market endpoint
 * and opens PUR_SupplyMarketBrowser in a new main tab with the returned mainId and searchId. All
 * values come from the form's in-memory model rather than a query, and any failed check stops the
 * whole request with a message.
 */
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.Util;
using Kingdee.K3.SCM.PurSupply.Business.PlugIn.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Kingdee.K3.SCM.PurSupply.Business.PlugIn
{
    /// <summary>
    /// 采购申请单插件
    /// </summary>
    [Description("采购申请单插件（供应商推荐）")]
    public class SupplyRequisitionEdit:AbstractBillPlugIn
    {

        public override void EntryBarItemClick(BarItemClickEventArgs e)
        {
            // The base handler runs first; after it, only the upper-cased key TBENTRYGETSUPPLY
            // starts the flow.
            base.EntryBarItemClick(e);
            switch (e.BarItemKey.ToUpperInvariant())
            {
                case "TBENTRYGETSUPPLY":
                    GoToSupplyMarket();
                    break;
                default:
                    break;
            }
        }

        private void GoToSupplyMarket()
        {
            List<Dictionary<string, string>> submitList = new List<Dictionary<string, string>>();

            string entityKey = "FEntity";
            // A bill whose document status is "Z" is refused before any row is read.
            var value = this.Model.GetValue("FDocumentStatus").ToString();
            if (value.ToUpper()== "Z")
            {
                this.View.ShowMessage(ResManager.LoadKDString("推荐供应商不支持‘暂存’状态的单据!", "00444737030009051", SubSystemType.SCM));
                return;
            }
            EntryGrid materialEntryGrid = base.View.GetControl<EntryGrid>(entityKey);
            // The selection comes from the grid control, so it reflects the rows the user
            // highlighted. More than ten stops here, while an empty selection reaches the final
            // message after the loop.
            var rows = materialEntryGrid.GetSelectedRows().ToList();
            if (rows.Count>10)
            {
                this.View.ShowMessage(ResManager.LoadKDString("选择单据数据过多!", "00444737030009052", SubSystemType.SCM));
                return;
            }

            for (int i = 0; i < rows.Count; i++)
            {
                // A null quantity becomes 0, so an empty quantity fails the check below just like
                // 0 or a negative value.
                var reqQty = Convert.ToDouble(this.Model.GetValue("FReqQty", rows[i])??0);
                var material = this.Model.GetValue("FMaterialId", rows[i]) as DynamicObject;
                var unit = this.Model.GetValue("FUnitId", rows[i]) as DynamicObject;
                // One bad row aborts everything: rows already collected are discarded and nothing
                // is posted.
                if (reqQty <= 0 || material == null)
                {
                    this.View.ShowMessage(ResManager.LoadKDString("明细物料、需求数量不能为空!", "00444737030009053", SubSystemType.SCM));
                    return;
                }
                
                // The unit is optional and is sent as an empty string when the row has none.
                string unitName = string.Empty;
                if (unit != null)
                {
                    // A null Name would throw here.
                    unitName = unit["Name"].ToString();
                }

                Dictionary<string, string> item = new Dictionary<string, string>();
                item["materialName"] = Convert.ToString(material["Name"] ?? string.Empty).Trim();
                item["materialModel"] = Convert.ToString(material["Specification"] ?? string.Empty).Trim();
                item["materialUnit"] = unitName;
                // Quantity is sent as the model value's own string form, not the double used in
                // the check. materialId stays empty because only the material-list flow sends a
                // material number.
                item["materialQty"] = Convert.ToString(this.Model.GetValue("FReqQty", rows[i]) ?? string.Empty).Trim();
                item["materialArrivalDate"] = Convert.ToString(this.Model.GetValue("FArrivalDate", rows[i]) ?? string.Empty).Trim();
                item["materialId"] = string.Empty;
                submitList.Add(item);
                
            }
            if (submitList.Count > 0)
            {

                JSONObject jsonObject = new JSONObject();
                jsonObject["data"] = submitList;
                // This source value is the same one the requisition list plug-in sends.
                jsonObject["source"] = SupplyWebBrowseType.RequisitionList.ToString();
                string postData = jsonObject.ToJSONString();

                try
                {
                    //请求获取token和mainId
                    string results = HttpsHelper.Post(string.Format(ConfigHelper.GetConfigHelper().ParticipleAPIUrl, Common.GetSupplyMarketToken(base.Context)), postData, 15000);
                    JSONObject retResult = JSONObject.Parse(results);

                    var isSuccess = Convert.ToBoolean(HttpsHelper.GetWebApiResultValue(retResult, "flag") ?? false);

                    if (isSuccess)
                    {

                        if (HttpsHelper.GetWebApiResultValue(retResult, "mainId") == null)
                        {
                            this.View.ShowMessage(ResManager.LoadKDString("请联系管理员，供应集市接口异常：", "00444737030009054", SubSystemType.SCM) + (HttpsHelper.GetWebApiResultValue(retResult, "message") ?? string.Empty) + ResManager.LoadKDString(",错误代码(", "00444737030009055", SubSystemType.SCM) + (HttpsHelper.GetWebApiResultValue(retResult, "code") ?? 0) + ")");
                            return;
                        }

                        var mainIdvalue = Convert.ToString(HttpsHelper.GetWebApiResultValue(retResult, "mainId"));
                        var searchIdvalue = Convert.ToString(HttpsHelper.GetWebApiResultValue(retResult, "searchId"));

                        DynamicFormShowParameter showparameter = new DynamicFormShowParameter();
                        showparameter.OpenStyle.ShowType = Kingdee.BOS.Core.DynamicForm.ShowType.MainNewTabPage;
                        showparameter.FormId = "PUR_SupplyMarketBrowser";
                        showparameter.CustomParams.Add("mainId", mainIdvalue);
                        showparameter.CustomParams.Add("searchId", searchIdvalue);
                        // toType repeats the posted source name for the browser form.
                        showparameter.CustomParams.Add("toType", SupplyWebBrowseType.RequisitionList.ToString());
                        this.View.ShowForm(showparameter);
                    }
                    else
                    {
                        this.View.ShowMessage(ResManager.LoadKDString("请联系管理员，供应集市接口异常：", "00444737030009054", SubSystemType.SCM) + (HttpsHelper.GetWebApiResultValue(retResult, "message") ?? string.Empty) + ResManager.LoadKDString(",错误代码(", "00444737030009055", SubSystemType.SCM) + (HttpsHelper.GetWebApiResultValue(retResult, "code") ?? 0) + ")");
                        return;
                    }
                }
                catch (Exception ex)
                {

                    this.View.ShowMessage(ResManager.LoadKDString("网络请求异常：", "00444737030009056", SubSystemType.SCM) + ex.Message);
                    return;
                }
            }
            else
            {
                // Reached only when no grid row was selected, because every selected row either
                // aborts the method or adds an item.
                this.View.ShowMessage(ResManager.LoadKDString("没有选中明细行物料！", "00444737030009057", SubSystemType.SCM));
            }
        }
    }
}
