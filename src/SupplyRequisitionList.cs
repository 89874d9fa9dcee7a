/*
 * Handles a toolbar click on a requisition list that shows entry rows. For up to ten selected rows
 * it queries PUR_Requisition by bill id and entry id and refuses bills in status "Z". It posts
 * each row's material name, model, unit name, required quantity and arrival date as JSON to the
 * supply-market endpoint. On a successful reply that carries mainId, it opens
 * PUR_SupplyMarketBrowser in a new main tab. BarItemClick fills the field-key members, and the
 * same strings serve as select items in GetBillInfo and as lookup keys in GoToSupplyMarket.
 */
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugIn;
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
using System.Linq;


namespace Kingdee.K3.SCM.PurSupply.Business.PlugIn
{
    /// <summary>
    /// 采购申请单列表插件
    /// </summary>
    [Description("采购申请单列表插件（供应商推荐）")]
    public class SupplyRequisitionList: AbstractListPlugIn
    {

        string formId;
        /// <summary>
        /// Field keys on PUR_Requisition. They are null until BarItemClick assigns them, and each
        /// is used twice: in the select list and when reading the result row.
        /// </summary>
        string materialField;
        string modelField;
        string materialIdField;
        string unitField;
        string qtyField;
        string arrivalDateField;
        string documentStatusField;

        public override void BarItemClick(BarItemClickEventArgs e)
        {
            formId = this.View.Model.OpenParameter.FormId;

            // These are assigned on every click before the switch, so GetBillInfo sees them set
            // whenever GoToSupplyMarket runs from here.
            materialIdField = "FMaterialId";
            materialField = "FMaterialName";
            // The lower-case "f" is kept as written. Lookup into the query result uses this same
            // string, so changing its case on one side only could break the read. FName reads the
            // unit's name, as the bill plug-in posts it, instead of its internal id.
            unitField = "fUnitId.FName";
            qtyField = "FReqQty";
            arrivalDateField = "FArrivalDate";
            modelField = "FMaterialModel";
            documentStatusField = "FDocumentStatus";

            // Only TBGETSUPPLY, compared upper-cased, starts the flow.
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
            // One to ten selected rows are accepted; outside that range nothing is queried.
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

                var collection = row.FieldValues;
                // A row lacking the FEntity key cannot be matched to a single entry, and the whole
                // request stops at the first such row.
                if (!collection.ContainsKey("FEntity"))
                {
                    this.View.ShowMessage(ResManager.LoadKDString("请选择带物料的分录列表!", "00444737030009064", SubSystemType.SCM));
                    return;
                }
                

                var dynobj = GetBillInfo(row);
                // Exactly one matching record is required. A non-numeric id (null result) or a row
                // no longer found is skipped silently.
                if (dynobj != null && dynobj.Count == 1)
                {
                    
                    // Status is checked per row, after its query, so a single "Z" bill anywhere in
                    // the selection discards every row gathered so far.
                    string billstatus = dynobj[0][documentStatusField].ToString();
                    if (billstatus.ToUpper() == "Z")
                    {
                        this.View.ShowMessage(ResManager.LoadKDString("推荐供应商不支持‘暂存’状态的单据!", "00444737030009051", SubSystemType.SCM));
                        return;
                    }
                    
                    Dictionary<string, string> item = new Dictionary<string, string>();
                    item["materialName"] = Convert.ToString(dynobj[0][this.materialField] ?? string.Empty).Trim();
                    item["materialModel"] = Convert.ToString(dynobj[0][this.modelField] ?? string.Empty).Trim();
                    item["materialUnit"] = Convert.ToString(dynobj[0][this.unitField] ?? string.Empty).Trim();
                    // Quantity and date are sent as the stored values' string forms, and a null
                    // value becomes an empty string.
                    item["materialQty"] = Convert.ToString(dynobj[0][this.qtyField] ?? string.Empty).Trim();
                    item["materialArrivalDate"] = Convert.ToString(dynobj[0][this.arrivalDateField] ?? string.Empty).Trim();
                    // materialId is sent empty, as in the bill plug-in; only the material-list
                    // flow fills it.
                    item["materialId"] = string.Empty;
                    submitList.Add(item);
                }
            }

            if (submitList.Count > 0)
            {

                JSONObject jsonObject = new JSONObject();
                jsonObject["data"] = submitList;
                // Same payload shape as the other flows, with source set to the requisition name.
                jsonObject["source"] = SupplyWebBrowseType.RequisitionList.ToString();
                string postData = jsonObject.ToJSONString();


                try
                {
                    //请求获取token和mainId
                    string results = HttpsHelper.Post(string.Format(ConfigHelper.GetConfigHelper().ParticipleAPIUrl, Common.GetSupplyMarketToken(base.Context)), postData, 15000);
                    JSONObject retResult = JSONObject.Parse(results);
                    // A missing flag counts as false and takes the error branch.
                    var isSuccess = Convert.ToBoolean(HttpsHelper.GetWebApiResultValue(retResult, "flag") ?? false);

                    if (isSuccess)
                    {

                        // A true flag without mainId is still treated as a service error, shown
                        // with the reply's message and its code, or 0 when the code is absent.
                        if (HttpsHelper.GetWebApiResultValue(retResult, "mainId") == null)
                        {
                            this.View.ShowMessage(ResManager.LoadKDString("请联系管理员，供应集市接口异常：", "00444737030009054", SubSystemType.SCM) + (HttpsHelper.GetWebApiResultValue(retResult, "message") ?? string.Empty) + ResManager.LoadKDString(",错误代码(", "00444737030009055", SubSystemType.SCM) + (HttpsHelper.GetWebApiResultValue(retResult, "code") ?? 0) + ")");
                            return;
                        }

                        var mainIdvalue = Convert.ToString(HttpsHelper.GetWebApiResultValue(retResult, "mainId"));
                        // searchId is passed on unchecked and becomes an empty string when absent.
                        var searchIdvalue = Convert.ToString(HttpsHelper.GetWebApiResultValue(retResult, "searchId"));

                        DynamicFormShowParameter showparameter = new DynamicFormShowParameter();
                        showparameter.OpenStyle.ShowType = Kingdee.BOS.Core.DynamicForm.ShowType.MainNewTabPage;
                        showparameter.FormId = "PUR_SupplyMarketBrowser";
                        showparameter.CustomParams.Add("mainId", mainIdvalue);
                        showparameter.CustomParams.Add("searchId", searchIdvalue);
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
                // Shown when every selected row was skipped for lacking a single matching record.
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
            var fid = dataRow["FBillHead"];
            // FBillHead is the bill id and FEntity the entry id. Both must parse as whole numbers,
            // or the method returns null.
            var eid = dataRow["FEntity"];

            long billId;
            long entryId;
            if (!long.TryParse(fid, out billId) || !long.TryParse(eid, out entryId))
            {
                return null;
            }

            // For example, FBillHead "100" and FEntity "205" give the filter " FID=100 AND
            // FENTRYID=205", so the query targets that one entry row.
            QueryBuilderParemeter queryParameter = new QueryBuilderParemeter()
            {
                FormId = "PUR_Requisition",
                FilterClauseWihtKey = " FID=" + billId + " AND FENTRYID=" + entryId + "",
                SelectItems = SelectorItemInfo.CreateItems(materialIdField, materialField, unitField, qtyField, arrivalDateField, modelField, documentStatusField)
            };
            DynamicObjectCollection objs = QueryServiceHelper.GetDynamicObjectCollection(base.Context, queryParameter, null);
            return objs;
        }
    }
}
