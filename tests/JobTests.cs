/*
 * Runs each plug-in job end to end through FormHost, against the market that TestHost starts: the
 * desktop and H5 cards, their links, the material list and purchase requisition buttons, and the
 * market browser. Each test opens a form on its own fresh database, acts on it as a user would,
 * and asserts what the view recorded. The search jobs first check that the browser opened with
 * numeric ids. They then click again with PostedMaterial to read the material that the plug-in
 * sent.
 */
using HostSdk;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.K3.SCM.PurSupply.Business.PlugIn.Helper;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static PurSupply.Tests.TestHost;

namespace PurSupply.Tests
{
    /// <summary>
    /// One test a job, each as the host runs it.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void DesktopCardShowsTheAccountsCounts()
        {
            FormHost card = FormHost.Open(NewContext(2), "PUR_SupplyGuiCard");
            // These first values are set when the card opens, before any request to the market,
            // which is why the counts below still read 0.
            Assert.Equal("images/biz/default/MainConsole/H5CardLayout/ic_user.png", card.View.GetControl("FImgUser").Properties["SourceUrl"]);
            Assert.Equal("TextHyperlinkButtonStyle", card.View.GetControl("FLiinkRefresh").Built["stylekey"]);
            Assert.Equal("Contoso Holdings", card.View.GetControl("FTitleAcctName").Properties["value"]);
            Assert.Equal("0次   >", Text(card, "FLinkLookCount"));

            // Only after the custom requests have run do the counts come from the market's card
            // data reply: recommend is the number of searches stored under the account, and the
            // other two come from the market's per-name count file.
            card.RunCustomRequests();
            Assert.Equal(new[] { "0次   >", "7次   >", "5次   >" }, new[] { Text(card, "FLinkRecommendCount"), Text(card, "FLinkLookCount"), Text(card, "FLinkAddCount") });
        }

        [Fact]
        public void H5CardShowsTheAccountsCounts()
        {
            // The same card job on the HTML client, whose builder sets the link's style as an
            // inline JSON string rather than a style key.
            FormHost card = FormHost.Open(NewContext(2, ClientType.Html), "PUR_SupplyH5Card");
            JSONObject style = JSONObject.Parse((string)card.View.GetControl("FLinkMore").Built["InlineStyle"]);
            Assert.Equal("right", style["text-align"]);
            Assert.Equal("kd-h5cardconsole-refreshbtn", card.View.GetControl("FBtnRefresh").Properties["StyleKey"]);
            Assert.Equal("0次   >", Text(card, "FLinkAddCount"));

            // Here the refresh button fetches the counts, where the desktop card above needed
            // RunCustomRequests.
            card.ClickButton("FBtnRefresh");
            Assert.Equal("5次   >", Text(card, "FLinkAddCount"));
            Assert.Equal("Contoso Holdings", card.View.GetControl("FTitleAcctName").Properties["value"]);
        }

        [Theory]
        [InlineData("PUR_SupplyGuiCard")]
        [InlineData("PUR_SupplyH5Card")]
        public void CardLinksOpenTheMarket(string formId)
        {
            FormHost card = FormHost.Open(NewContext(101), formId);
            string[] links = { "FLinkRecommendCount", "FLinkLookCount", "FLinkAddCount", "FLinkMore" };
            string[] toTypes = { "RecommendCard", "CollectionCard", "ContactCard", "MaintainCard" };
            // The links and types are paired by index, so each click must open a browser whose
            // toType matches the one at the same position.
            for (int i = 0; i < links.Length; i++)
            {
                card.ClickButton(links[i]);
                AssertBrowserOpened(card, toTypes[i]);
            }
        }

        [Fact]
        public void MaterialListRecommendsSuppliers()
        {
            FormHost list = FormHost.OpenList(NewContext(101), "BD_MATERIAL");
            list.SelectListRows(("1", null), ("2", null));
            list.ClickBarItem("tbGetSupply");
            DynamicFormView browser = AssertBrowserOpened(list, "MaterialList");
            // mainId is the market account's id and searchId its running search number, so both
            // must be plain digits.
            Assert.Matches("^[0-9]+$", Convert.ToString(browser.OpenParameter.GetCustomParameter("mainId")));
            Assert.Matches("^[0-9]+$", Convert.ToString(browser.OpenParameter.GetCustomParameter("searchId")));

            // A second click with one row selected lets PostedMaterial read the body; with row 2
            // alone, the first posted material must be its code.
            list.SelectListRows(("2", null));
            Assert.Equal("M002", (string)PostedMaterial(list, "tbGetSupply")["materialId"]);
        }

        [Fact]
        public void RequisitionListRecommendsSuppliers()
        {
            FormHost list = FormHost.OpenList(NewContext(101), "PUR_Requisition");
            // Rows are (bill id, entry id) pairs; entries 11 and 12 both belong to bill 1.
            list.SelectListRows(("1", "11"), ("1", "12"));
            list.ClickBarItem("tbGetSupply");
            Assert.Matches("^[0-9]+$", Convert.ToString(AssertBrowserOpened(list, "RequisitionList").OpenParameter.GetCustomParameter("searchId")));

            list.SelectListRows(("1", "12"));
            Assert.Equal("PCS", (string)PostedMaterial(list, "tbGetSupply")["materialUnit"]);
        }

        [Fact]
        public void RequisitionBillRecommendsSuppliers()
        {
            FormHost bill = FormHost.Open(NewContext(101), "PUR_Requisition");
            DynamicObject material = new DynamicObject();
            material["Name"] = "Hex bolt";
            // The material, quantity and status are set exactly as RequisitionBillRefusals shows
            // they must be: a material with a Name, a quantity above zero and a status other than
            // Z, on a selected entry row.
            bill.Model.SetValue("FDocumentStatus", "C");
            bill.Model.SetValue("FMaterialId", material, 0);
            bill.Model.SetValue("FReqQty", 500m, 0);
            bill.SelectEntryRows(0);
            bill.ClickBarItem("tbEntryGetSupply");
            Assert.Matches("^[0-9]+$", Convert.ToString(AssertBrowserOpened(bill, "RequisitionList").OpenParameter.GetCustomParameter("mainId")));
        }

        [Fact]
        public void BrowserShowsTheMarketPage()
        {
            Dictionary<string, object> parameters = new Dictionary<string, object> { { "toType", "MaterialList" }, { "mainId", "5" }, { "searchId", "9" } };
            DynamicFormView browser = FormHost.Open(NewContext(101), "PUR_SupplyMarketBrowser", parameters).View;
            Assert.Equal("kdwebbrowser", browser.GetControl("FPanelWebBrowse").Built["xtype"]);
            Assert.Equal("供需集市-供应商推荐", browser.FormTitle.ToString());

            string source = (string)browser.GetControl("FPanelWebBrowse").Properties["Source"];
            // The token is whatever follows the last '=' in the page address, so the next line
            // checks that the rest of the address is the index URL formatted with mainId, searchId
            // and toType.
            string token = source.Substring(source.LastIndexOf('=') + 1);
            Assert.Equal(string.Format(ConfigHelper.GetConfigHelper().SupplyMarketUrlIndex, "5", "9", "MaterialList", token), source);
            // Posting to the card data API with that token shows it is live: the market answers an
            // unknown token with flag false.
            JSONObject cardData = JSONObject.Parse(HttpsHelper.Post(string.Format(ConfigHelper.GetConfigHelper().CardDataAPIUrl, token), "{}", 5000));
            Assert.Equal(true, cardData["flag"]);
            // On the desktop client the browser control gets exactly one method call;
            // BrowserNotices shows that the HTML client gets none.
            Assert.Equal("StartTime", browser.GetControl("FPanelWebBrowse").InvokedMethods.Single().Method);
            Assert.Contains(browser.Actions, action => action.Key == "notShowMainFormHolder");
        }
    }
}
