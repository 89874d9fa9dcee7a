using Example;
using HostSdk;
using Kingdee.BOS;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.K3.SCM.PurSupply.Business.PlugIn.Helper;
using Microsoft.Data.Sqlite;
using SupplyMarket;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;

// The tests share one market on the address of the shipped settings, and some stop it for a while.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PurSupply.Tests
{
    /// <summary>
    /// What the tests share: the market, a database of the example's data per test, and reading back the views.
    /// </summary>
    public static class TestHost
    {
        private static readonly string Address = new Uri(ConfigHelper.GetConfigHelper().TokenAPIUrl).GetLeftPart(UriPartial.Authority) + "/";
        private static HttpListener market;

        static TestHost()
        {
            market = Market.Start(Address);
        }

        public static Context NewContext(long orgId, ClientType clientType = ClientType.Desktop)
        {
            string path = Path.Combine(Path.GetTempPath(), "pursupply-test-" + Guid.NewGuid().ToString("N") + ".db");
            return new Context { ClientType = clientType, CurrentOrganizationInfo = new OrganizationInfo { ID = orgId }, ConnectionString = SampleDatabase.Create(path) };
        }

        public static void Sql(Context ctx, string sql)
        {
            using (SqliteConnection connection = new SqliteConnection(ctx.ConnectionString))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the action while the market is unreachable, then starts a new one.
        /// </summary>
        public static void MarketDown(Action action)
        {
            market.Close();
            try
            {
                action();
            }
            finally
            {
                market = Market.Start(Address);
            }
        }

        /// <summary>
        /// Clicks the bar item with the participle API pointed at a listener that takes the request and
        /// fails it, and returns the first material that the plug-in posted.
        /// </summary>
        public static JsonNode PostedMaterial(FormHost host, string barItem)
        {
            ConfigHelper config = ConfigHelper.GetConfigHelper();
            string participle = config.ParticipleAPIUrl;
            HttpListener capture = new HttpListener();
            capture.Prefixes.Add(Address + "capture/");
            capture.Start();
            config.ParticipleAPIUrl = Address + "capture/?token={0}";
            Task<string> body = Task.Run(() =>
            {
                HttpListenerContext request = capture.GetContext();
                string text = new StreamReader(request.Request.InputStream).ReadToEnd();
                request.Response.StatusCode = 503;
                request.Response.Close();
                return text;
            });
            try
            {
                host.ClickBarItem(barItem);
            }
            finally
            {
                config.ParticipleAPIUrl = participle;
                capture.Close();
            }
            return JsonNode.Parse(body.Result)["data"][0];
        }

        public static string Text(FormHost host, string key)
        {
            return host.View.GetControl(key).Text;
        }

        public static string LastMessage(FormHost host)
        {
            return host.View.Messages.Last().Text;
        }

        /// <summary>
        /// Asserts that the host opened the market browser in a new tab with the type, and returns it.
        /// </summary>
        public static DynamicFormView AssertBrowserOpened(FormHost host, string toType)
        {
            Assert.Empty(host.View.Messages);
            (DynamicFormShowParameter parameter, DynamicFormView browser) = host.View.ShownForms.Last();
            Assert.Equal("PUR_SupplyMarketBrowser", parameter.FormId);
            Assert.Equal(ShowType.MainNewTabPage, parameter.OpenStyle.ShowType);
            Assert.Equal(toType, browser.OpenParameter.GetCustomParameter("toType"));
            return browser;
        }
    }
}
