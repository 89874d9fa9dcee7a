/*
 * Covers the refusals and branches behind the jobs in JobTests. It checks the messages the list
 * and bill buttons give for empty, oversized, missing and wrong-status selections, and the
 * market's own refusals passed on with their code. It also covers the cards' timer schedule and
 * failed fetch, and the browser's notices. Several tests change the test's own database with Sql
 * before opening a form, since each NewContext has a separate database. The three refusal tests
 * end by asserting that no form was shown, so each refusal stops the job before the browser opens.
 */
using HostSdk;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.K3.SCM.PurSupply.Business.PlugIn.Helper;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static PurSupply.Tests.TestHost;

namespace PurSupply.Tests
{
    /// <summary>
    /// The rules, branches and error paths that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// The plug-in's prefix for a market refusal, which is followed by the market's message and
        /// then its code, as in the assertion on material 4.
        /// </summary>
        private const string Refused = "请联系管理员，供应集市接口异常：";

        /// <summary>
        /// Returns the newest message, so each check reads the reply to its own click even after
        /// earlier messages.
        /// </summary>
        private static string Click(FormHost host, string barItem)
        {
            host.ClickBarItem(barItem);
            return LastMessage(host);
        }

        [Fact]
        public void MaterialListRefusals()
        {
            Context ctx = NewContext(101);
            // Material 4 is given an empty name so that the market, not the plug-in, refuses it:
            // the market rejects any material without a materialName with code 400.
            Sql(ctx, "INSERT INTO BD_MATERIAL VALUES (4, 'M004', '', 'no name')");
            FormHost list = FormHost.OpenList(ctx, "BD_MATERIAL");
            Assert.Equal("没有选择任何数据，请先选择数据!", Click(list, "tbGetSupply"));
            // Eleven rows are refused as too many, while the two-row selection in JobTests passes.
            list.SelectListRows(Enumerable.Range(1, 11).Select(id => (id.ToString(), (string)null)).ToArray());
            Assert.Equal("选择单据数据过多!", Click(list, "tbGetSupply"));
            // Neither 99 nor x matches a material id, so the plug-in finds no rows.
            list.SelectListRows(("99", null), ("x", null));
            Assert.Equal("选中单据不存在，请刷新后重新选择!", Click(list, "tbGetSupply"));
            list.SelectListRows(("4", null));
            Assert.Equal(Refused + "a material has no materialName,错误代码(400)", Click(list, "tbGetSupply"));

            list.SelectListRows(("1", null));
            // With the market closed the request fails at the network level, which gives a
            // different prefix than a market refusal.
            MarketDown(() => Assert.StartsWith("网络请求异常：", Click(list, "tbGetSupply")));
            ConfigHelper config = ConfigHelper.GetConfigHelper();
            string participle = config.ParticipleAPIUrl;
            config.ParticipleAPIUrl = config.CardDataAPIUrl;
            try
            {
                // The card data API answers with a flag but no mainId.
                Assert.Equal(Refused + ",错误代码(0)", Click(list, "tbGetSupply"));
            }
            finally
            {
                // Restored in finally so the changed URL cannot outlast this test, even when the
                // assertion fails.
                config.ParticipleAPIUrl = participle;
            }
            Assert.Empty(list.View.ShownForms);
        }

        [Fact]
        public void RequisitionListRefusals()
        {
            FormHost list = FormHost.OpenList(NewContext(101), "PUR_Requisition");
            // A row with no entry id is refused before any status check.
            list.SelectListRows(("1", null));
            Assert.Equal("请选择带物料的分录列表!", Click(list, "tbGetSupply"));
            // Bill 1's entries pass in JobTests, so bill 2 is the one refused for its status.
            list.SelectListRows(("1", "11"), ("2", "21"));
            Assert.Equal("推荐供应商不支持‘暂存’状态的单据!", Click(list, "tbGetSupply"));
            // Entry 99 does not exist, so the selection matches nothing.
            list.SelectListRows(("1", "99"));
            Assert.Equal("选中单据不存在，请刷新后重新选择!", Click(list, "tbGetSupply"));
            Assert.Empty(list.View.ShownForms);
        }

        [Fact]
        public void RequisitionBillRefusals()
        {
            FormHost bill = FormHost.Open(NewContext(101), "PUR_Requisition");
            bill.Model.SetValue("FDocumentStatus", "Z");
            Assert.Equal("推荐供应商不支持‘暂存’状态的单据!", Click(bill, "tbEntryGetSupply"));
            bill.Model.SetValue("FDocumentStatus", "C");
            // The status check comes first; once it passes, an empty entry selection is refused.
            Assert.Equal("没有选中明细行物料！", Click(bill, "tbEntryGetSupply"));
            bill.SelectEntryRows(Enumerable.Range(0, 11).ToArray());
            Assert.Equal("选择单据数据过多!", Click(bill, "tbEntryGetSupply"));

            // Row 0 has a material with no Name and a zero quantity, and row 1 has a quantity but
            // no material. Both rows give the same refusal.
            bill.Model.SetValue("FMaterialId", new DynamicObject(), 0);
            bill.Model.SetValue("FReqQty", 0m, 0);
            bill.Model.SetValue("FReqQty", 3m, 1);
            bill.SelectEntryRows(0);
            Assert.Equal("明细物料、需求数量不能为空!", Click(bill, "tbEntryGetSupply"));
            bill.SelectEntryRows(1);
            Assert.Equal("明细物料、需求数量不能为空!", Click(bill, "tbEntryGetSupply"));
            Assert.Empty(bill.View.ShownForms);
        }

        /// <summary>
        /// The timer fetches on each of the first five ticks, then only when the parent
        /// organisation changes; a failed fetch keeps the last counts.
        /// </summary>
        [Theory]
        [InlineData("PUR_SupplyGuiCard", "FLiinkRefresh")]
        [InlineData("PUR_SupplyH5Card", "FBtnRefresh")]
        public void CardTimerAndFailedFetch(string formId, string refreshKey)
        {
            Context ctx = NewContext(301);
            // Organisation 301 gets a parent 300 with a name unique to the form, so its market
            // account starts with no searches.
            Sql(ctx, "INSERT INTO ORG_Organizations VALUES (300, 'Timer " + formId + "', 0), (301, 'Timer branch', 300)");
            FormHost card = FormHost.Open(ctx, formId);
            for (int i = 0; i < 4; i++)
            {
                card.Tick();
            }
            // The search is posted between the fourth and fifth ticks, so the fifth tick's fetch
            // counts it.
            PostSearch(ctx);
            card.Tick();
            // This second search comes after the fifth tick; the next two ticks fetch nothing
            // while the parent stays the same, so the count stays at 1.
            PostSearch(ctx);
            card.Tick();
            card.Tick();
            Assert.Equal("1次   >", Text(card, "FLinkRecommendCount"));

            // Renaming the parent is the change that makes the timer fetch again, this time for
            // the account under the new name.
            Sql(ctx, "UPDATE ORG_Organizations SET FNAME = 'Contoso Holdings' WHERE FORGID = 300");
            card.Tick();
            card.Tick();
            Assert.Equal("Contoso Holdings", card.View.GetControl("FTitleAcctName").Properties["value"]);
            Assert.Equal("7次   >", Text(card, "FLinkLookCount"));

            // MarketDown closes the market and then starts a new one, whose accounts and searches
            // begin empty.
            MarketDown(() => card.ClickButton(refreshKey));
            Assert.Equal("7次   >", Text(card, "FLinkLookCount"));
        }

        [Fact]
        public void BrowserNotices()
        {
            Dictionary<string, object> maintain = new Dictionary<string, object> { { "toType", "MaintainCard" } };
            // With no toType or other parameters, the browser only gives a notice and never sets a
            // title.
            DynamicFormView browser = FormHost.Open(NewContext(101), "PUR_SupplyMarketBrowser").View;
            Assert.Equal("参数异常！", browser.Messages.First().Text);
            Assert.Null(browser.FormTitle);

            Context html = NewContext(101, ClientType.Html);
            browser = FormHost.Open(html, "PUR_SupplyMarketBrowser", maintain).View;
            // On the HTML client, MaintainCard uses SupplyInfoUrl with an empty second argument.
            // StartsWith leaves room for whatever follows that prefix.
            Assert.StartsWith(string.Format(ConfigHelper.GetConfigHelper().SupplyInfoUrl, "MaintainCard", ""), (string)browser.GetControl("FPanelWebBrowse").Properties["Source"]);
            Assert.Empty(browser.GetControl("FPanelWebBrowse").InvokedMethods);

            // A blank organisation name makes the token request carry an empty orgName. The market
            // refuses that, and the browser shows the market's message as is.
            Sql(html, "UPDATE ORG_Organizations SET FNAME = '' WHERE FORGID = 1");
            browser = FormHost.Open(html, "PUR_SupplyMarketBrowser", maintain).View;
            Assert.Equal("orgName is empty", browser.Messages.Last().Text);
        }

        private static void PostSearch(Context ctx)
        {
            // Posts straight to the participle API with the context's token, so the account's
            // stored search count, which card data reports as recommend, rises by one.
            string url = string.Format(ConfigHelper.GetConfigHelper().ParticipleAPIUrl, Common.GetSupplyMarketToken(ctx));
            HttpsHelper.Post(url, "{\"data\":[{\"materialName\":\"Hex bolt\"}],\"source\":\"MaterialList\"}", 5000);
        }
    }
}
