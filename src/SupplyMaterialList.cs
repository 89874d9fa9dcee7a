/*
 * Handles a toolbar click on a material list. For up to ten selected rows it reads each material's
 * number, name and specification from BD_MATERIAL and posts them as JSON to a supply-market
 * endpoint. It then opens the PUR_SupplyMarketBrowser form in a new main tab with the mainId and
 * searchId that the service returns. BarItemClick sets the field-name members before dispatching,
 * and GetBillInfo uses them to build its query, so GoToSupplyMarket relies on that click having
 * run first. Failed checks and failed requests end in a message shown to the user.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.Resource;
using Kingdee.BOS.ServiceHelper;
using Kingdee.BOS.Util;
using Kingdee.K3.SCM.PurSupply.Business.PlugIn.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;


namespace Kingdee.K3.SCM.PurSupply.Business.PlugIn
{
    /// <summary>
    /// 物料列表插件
    /// </summary>
    [Description("物料列表插件（供应商推荐）")]
    public class SupplyMaterialList: Kingdee.BOS.Core.List.PlugIn.AbstractListPlugIn
    {
        string formId;
        /// <summary>
        /// Field keys on BD_MATERIAL, used both as query select items and as keys when reading the
        /// result row; they stay null until BarItemClick assigns them.
        /// </summary>
        string materialField;
        string modelField;
        string materialNumberField;

        public override void OnLoad(EventArgs e)
        {
        }

        public override void BarItemClick(BarItemClickEventArgs e)
        {

            formId = this.View.Model.OpenParameter.FormId;

            // These must be set before GoToSupplyMarket runs, because GetBillInfo selects by them
            // and the result row is read back by them.
            materialNumberField = "FNumber";
            modelField = "FSPECIFICATION";
            materialField = "FNAME";

            // Keys are compared upper-cased, so TBGETSUPPLY in any case starts the flow; every
            // other key does nothing.
            switch (e.BarItemKey.ToUpperInvariant())
            {
                case "TBGETSUPPLY":
                    //右键物料列表推荐
                    GoToSupplyMarket();
                    break;
                default:
                    break;
            }
        }

        private void GoToSupplyMarket()
        {
            //没有选择任何数据
            if (this.ListView.SelectedRowsInfo.Count < 1)
            {
                this.View.ShowMessage(ResManager.LoadKDString("没有选择任何数据，请先选择数据!", "00444737030009058", SubSystemType.SCM));
                return;
            }
            // Between one and ten selected rows are accepted; eleven or more stop here with
            // nothing posted.
            if (this.ListView.SelectedRowsInfo.Count > 10)
            {
                this.View.ShowMessage(ResManager.LoadKDString("选择单据数据过多!", "00444737030009052", SubSystemType.SCM));
                return;
            }

            List<Dictionary<string, string>> submitList = new List<Dictionary<string, string>>();

            ListSelectedRowCollection selectedRows = this.ListView.SelectedRowsInfo;
            for (int i = 0; i < selectedRows.Count; i++)
            {
                ListSelectedRow row = selectedRows[i];


                var dynobj = GetBillInfo(row);
                // A row is sent only when its query returns exactly one record. A non-numeric key
                // (null result) or a row no longer found is skipped silently, and the final
                // message appears only when every row was skipped.
                if (dynobj != null && dynobj.Count == 1)
                {
                    Dictionary<string, string> item = new Dictionary<string, string>();
                    item["materialName"] = Convert.ToString(dynobj[0][this.materialField] ?? string.Empty).Trim();
                    item["materialModel"] = Convert.ToString(dynobj[0][this.modelField] ?? string.Empty).Trim();
                    item["materialId"] = Convert.ToString(dynobj[0][this.materialNumberField] ?? string.Empty).Trim();
                    // The material list has no unit, quantity or arrival date, so these keys are
                    // sent empty to keep the same six-key shape the requisition plug-ins post.
                    item["materialUnit"] = string.Empty;
                    item["materialQty"] = string.Empty;
                    item["materialArrivalDate"] = string.Empty;
                    submitList.Add(item);
                }
            }

            if (submitList.Count > 0)
            {

                JSONObject jsonObject = new JSONObject();
                // Payload shape: {"data": [six-key objects], "source": "MaterialList"}, where
                // source is the enum member's name.
                jsonObject["data"] = submitList;
                jsonObject["source"] = SupplyWebBrowseType.MaterialList.ToString();
                string postData = jsonObject.ToJSONString();


                try
                {
                    //请求获取token和mainId
                    string results = HttpsHelper.Post(string.Format(ConfigHelper.GetConfigHelper().ParticipleAPIUrl, Common.GetSupplyMarketToken(base.Context)), postData, 15000);
                    JSONObject retResult = JSONObject.Parse(results);
                    // A missing flag is treated as false, so a reply without it takes the error
                    // branch.
                    var isSuccess = Convert.ToBoolean(HttpsHelper.GetWebApiResultValue(retResult, "flag") ?? false);

                    if (isSuccess)
                    {

                        // Even when flag is true, a reply lacking mainId is an error. The message
                        // appends the reply's message text and its code, with code shown as 0 when
                        // absent.
                        if (HttpsHelper.GetWebApiResultValue(retResult, "mainId") == null)
                        {
                            this.View.ShowMessage(ResManager.LoadKDString("请联系管理员，供应集市接口异常：", "00444737030009054", SubSystemType.SCM) + (HttpsHelper.GetWebApiResultValue(retResult, "message") ?? string.Empty) + ResManager.LoadKDString(",错误代码(", "00444737030009055", SubSystemType.SCM) + (HttpsHelper.GetWebApiResultValue(retResult, "code") ?? 0) + ")");
                            return;
                        }

                        var mainIdvalue = Convert.ToString(HttpsHelper.GetWebApiResultValue(retResult, "mainId"));
                        // searchId is not checked; when it is missing, Convert.ToString turns it
                        // into an empty string.
                        var searchIdvalue = Convert.ToString(HttpsHelper.GetWebApiResultValue(retResult, "searchId"));

                        DynamicFormShowParameter showparameter = new DynamicFormShowParameter();
                        showparameter.OpenStyle.ShowType = Kingdee.BOS.Core.DynamicForm.ShowType.MainNewTabPage;
                        // The browser form receives mainId, searchId and toType as custom
                        // parameters; toType repeats the source name that was posted.
                        showparameter.FormId = "PUR_SupplyMarketBrowser";
                        showparameter.CustomParams.Add("mainId", mainIdvalue);
                        showparameter.CustomParams.Add("searchId", searchIdvalue);
                        showparameter.CustomParams.Add("toType", SupplyWebBrowseType.MaterialList.ToString());
                        this.View.ShowForm(showparameter);
                    }
                    else
                    {
                        this.View.ShowMessage(ResManager.LoadKDString("请联系管理员，供应集市接口异常：", "00444737030009054", SubSystemType.SCM) + (HttpsHelper.GetWebApiResultValue(retResult, "message") ?? string.Empty) + ResManager.LoadKDString(",错误代码(", "00444737030009055", SubSystemType.SCM) + (HttpsHelper.GetWebApiResultValue(retResult, "code") ??0) + ")");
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
                this.View.ShowMessage(ResManager.LoadKDString("选中单据不存在，请刷新后重新选择!", "00444737030009063", SubSystemType.SCM));
            }
        }

        /// <summary>
        /// 获取表单信息
        /// </summary>
        /// <param name="listSelectRow"></param>
        /// <returns></returns>
        private DynamicObjectCollection GetBillInfo(ListSelectedRow listSelectRow)
        {

            //获取选中行
            var dataRow = listSelectRow.FieldValues;
            // FBillHead holds the row's primary key, which this list treats as the material id. A
            // value that is not a whole number returns null, and the caller then skips the row.
            var fid = dataRow["FBillHead"];

            long materialId;
            if (!long.TryParse(fid, out materialId))
            {
                return null;
            }

            // The filter text is built from the parsed long; for example, key "1001" yields "
            // FMATERIALID=1001". The select list uses the same three field keys that
            // GoToSupplyMarket reads back.
            QueryBuilderParemeter queryParameter = new QueryBuilderParemeter()
            {
                FormId = "BD_MATERIAL",
                FilterClauseWihtKey = " FMATERIALID=" + materialId + "",
                SelectItems = SelectorItemInfo.CreateItems(materialNumberField, this.materialField, this.modelField)
            };
            // The caller accepts this collection only when it holds exactly one row.
            DynamicObjectCollection objs = QueryServiceHelper.GetDynamicObjectCollection(base.Context, queryParameter, null);
            return objs;
        }


    }
}
