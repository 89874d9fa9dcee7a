// Does the host's part for every job of the supply-market plug-ins once, on the host stand-in, and
// prints what came back. Start the market stand-in first: dotnet run --project stubs/SupplyMarket
using HostSdk;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Orm.DataEntity;
using System;
using System.Collections.Generic;
using System.IO;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            // The file in the temp folder is deleted and refilled on each run, so every run starts
            // from the same rows.
            string database = SampleDatabase.Create(Path.Combine(Path.GetTempPath(), "pursupply-example.db"));
            // Organisation 101 has parent 1 in the sample data, so Common.GetParentOrgUser sends
            // Northwind Group, not Northwind Shanghai, when it asks the market for a token.
            OrganizationInfo org = new OrganizationInfo { ID = 101, Name = "Northwind Shanghai" };
            // Both contexts share the organisation and database and differ only in client type, so
            // the card jobs run once for the desktop card and once for the H5 card.
            Context desktop = new Context { ClientType = ClientType.Desktop, CurrentOrganizationInfo = org, ConnectionString = database };
            Context html = new Context { ClientType = ClientType.Html, CurrentOrganizationInfo = org, ConnectionString = database };

            Cards(desktop, "PUR_SupplyGuiCard", "FLiinkRefresh");
            Cards(html, "PUR_SupplyH5Card", "FBtnRefresh");

            Console.WriteLine("== 5. Material list: recommend suppliers for Hex bolt and Ball bearing");
            FormHost materials = FormHost.OpenList(desktop, "BD_MATERIAL");
            // A null entry id selects the bill head only; ids 1 and 2 are the Hex bolt and Ball
            // bearing rows of BD_MATERIAL.
            materials.SelectListRows(("1", null), ("2", null));
            materials.ClickBarItem("tbGetSupply");
            Print(materials.View);

            Console.WriteLine("== 6. Requisition list: two entries of bill 1, then the entry of bill 2 (status Z)");
            FormHost requisitions = FormHost.OpenList(desktop, "PUR_Requisition");
            // Entries 11 and 12 both belong to bill 1; SelectListRows clears the earlier
            // selection, so the second click sees only entry 21 of bill 2, whose status is Z.
            requisitions.SelectListRows(("1", "11"), ("1", "12"));
            requisitions.ClickBarItem("tbGetSupply");
            requisitions.SelectListRows(("2", "21"));
            requisitions.ClickBarItem("tbGetSupply");
            Print(requisitions.View);

            Console.WriteLine("== 7. Requisition bill: its first entry row");
            FormHost bill = FormHost.Open(desktop, "PUR_Requisition");
            // The bill is filled by hand with the values of entry 11 in the sample data; the
            // trailing 0 is the entry row index, which the head field FDocumentStatus does not
            // take.
            bill.Model.SetValue("FDocumentStatus", "C");
            bill.Model.SetValue("FMaterialId", Entity("Hex bolt", "M8x40"), 0);
            bill.Model.SetValue("FUnitId", Entity("PCS", null), 0);
            bill.Model.SetValue("FReqQty", 500m, 0);
            bill.Model.SetValue("FArrivalDate", new DateTime(2027, 1, 15), 0);
            // Row 0 is set as the entry grid's selection before the entry toolbar item is clicked.
            bill.SelectEntryRows(0);
            bill.ClickBarItem("tbEntryGetSupply");
            Print(bill.View);

            Console.WriteLine("== 8. Market browser opened for the supply information page");
            // The toType custom parameter is set at open time; Print reads it back from the view's
            // open parameter.
            Print(FormHost.Open(desktop, "PUR_SupplyMarketBrowser", new Dictionary<string, object> { { "toType", "MaintainCard" } }).View);
        }

        /// <summary>
        /// Jobs 1 to 4: opens a card, lets its data arrive, then clicks each link.
        /// </summary>
        private static void Cards(Context ctx, string formId, string refreshKey)
        {
            Console.WriteLine("== " + formId + " (" + ctx.ClientType + " client): counts");
            FormHost card = FormHost.Open(ctx, formId);
            // Built holds what builder plug-ins wrote in CreateControl while the form opened; the
            // title is read from Properties instead.
            Console.WriteLine("title: " + card.View.GetControl("FTitleAcctName").Properties["value"] + ", image: " + card.View.GetControl("FImgUser").Built["src"]);
            PrintCounts(card.View, "opened");
            // Custom requests wait as view actions until the host carries them out, so the counts
            // printed before and after this step show what it filled.
            card.RunCustomRequests();
            PrintCounts(card.View, "HTTP custom request");
            card.Tick();
            card.Tick();
            PrintCounts(card.View, "two ticks");
            card.ClickButton(refreshKey);
            PrintCounts(card.View, "refresh");

            Console.WriteLine("== " + formId + ": links");
            // Every link is clicked on the same card; the forms they open collect in ShownForms
            // and are printed together afterwards.
            foreach (string key in new[] { "FLinkRecommendCount", "FLinkLookCount", "FLinkAddCount", "FLinkMore" })
            {
                card.ClickButton(key);
            }
            Print(card.View);
        }

        private static void PrintCounts(DynamicFormView view, string after)
        {
            Console.WriteLine(after + ": recommend " + view.GetControl("FLinkRecommendCount").Text + " collection " + view.GetControl("FLinkLookCount").Text + " toContact " + view.GetControl("FLinkAddCount").Text);
        }

        /// <summary>
        /// Prints a form's title and messages, and the same for each form it opened.
        /// </summary>
        private static void Print(DynamicFormView view)
        {
            if (view.FormTitle != null)
            {
                Console.WriteLine("title: " + view.FormTitle + " | toType " + view.OpenParameter.GetCustomParameter("toType"));
                Console.WriteLine("Source: " + view.GetControl("FPanelWebBrowse").Properties["Source"]);
            }
            // Recursion prints nested forms depth first, each right after the line naming where it
            // was opened.
            foreach ((DynamicFormShowParameter Parameter, DynamicFormView View) shown in view.ShownForms)
            {
                Console.Write("opened " + shown.Parameter.FormId + " in " + shown.Parameter.OpenStyle.ShowType + ": ");
                Print(shown.View);
            }
            foreach ((string Text, MessageBoxType Type) message in view.Messages)
            {
                Console.WriteLine("message (" + message.Type + "): " + message.Text);
            }
        }

        /// <summary>
        /// A reference row with only the Name and Specification keys, used as the value of a
        /// base-data field such as material or unit.
        /// </summary>
        private static DynamicObject Entity(string name, string specification)
        {
            DynamicObject entity = new DynamicObject();
            entity["Name"] = name;
            entity["Specification"] = specification;
            return entity;
        }
    }
}
