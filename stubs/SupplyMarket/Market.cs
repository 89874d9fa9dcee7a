// Stand-in for the supply market web service: the token, card data and participle APIs, with its
// accounts kept in memory. Every reply is JSON with "flag"; a refusal also has "message" and "code".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace SupplyMarket
{
    /// <summary>
    /// 供需集市服务
    /// </summary>
    public class Market
    {
        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, Account> tokens = new Dictionary<string, Account>();
        private readonly JsonNode counts = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "accounts.json")));
        private int lastSearchId;

        /// <summary>
        /// Starts a market on the address (such as http://localhost:18655/); stop it by closing the listener.
        /// </summary>
        public static HttpListener Start(string address)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(address);
            listener.Start();
            Market market = new Market();
            Task.Run(() => market.Serve(listener));
            return listener;
        }

        private void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }
                JsonObject reply;
                try
                {
                    string body = context.Request.HasEntityBody ? new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd() : "";
                    reply = this.Handle(context.Request.Url.AbsolutePath, context.Request.QueryString["token"], JsonNode.Parse(body == "" ? "{}" : body));
                }
                catch (Exception ex) when (ex is JsonException || ex is InvalidOperationException)
                {
                    reply = Refuse(400, "Bad request: " + ex.Message);
                }
                try
                {
                    context.Response.StatusCode = reply == null ? 404 : 200;
                    byte[] bytes = Encoding.UTF8.GetBytes(reply == null ? "" : reply.ToJsonString());
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
                {
                    // The listener answered the request itself (such as a POST without a length), or the client left.
                }
            }
        }

        private JsonObject Handle(string path, string token, JsonNode body)
        {
            if (path == "/api/token")
            {
                string orgName = (string)body["orgName"];
                if (string.IsNullOrEmpty(orgName))
                {
                    return Refuse(400, "orgName is empty");
                }
                Account account;
                if (!this.accounts.TryGetValue(orgName, out account))
                {
                    account = this.accounts[orgName] = new Account { Id = this.accounts.Count + 1, Name = orgName };
                }
                token = Guid.NewGuid().ToString("N");
                this.tokens[token] = account;
                return new JsonObject { ["flag"] = true, ["token"] = token };
            }
            if (path != "/api/cardData" && path != "/api/participle")
            {
                return null;
            }
            Account owner;
            if (token == null || !this.tokens.TryGetValue(token, out owner))
            {
                return Refuse(401, "token is invalid");
            }
            if (path == "/api/cardData")
            {
                JsonNode count = this.counts[owner.Name];
                return new JsonObject
                {
                    ["flag"] = true,
                    ["recommend"] = owner.Searches.Count,
                    ["collection"] = (int?)count?["collection"] ?? 0,
                    ["toContact"] = (int?)count?["toContact"] ?? 0
                };
            }
            JsonArray items = body["data"] as JsonArray;
            if (items == null || items.Count == 0)
            {
                return Refuse(400, "no materials to search for");
            }
            if (items.Any(item => string.IsNullOrEmpty((string)item?["materialName"])))
            {
                return Refuse(400, "a material has no materialName");
            }
            int searchId = ++this.lastSearchId;
            owner.Searches[searchId] = body;
            return new JsonObject { ["flag"] = true, ["mainId"] = owner.Id, ["searchId"] = searchId };
        }

        private static JsonObject Refuse(int code, string message)
        {
            return new JsonObject { ["flag"] = false, ["message"] = message, ["code"] = code };
        }

        /// <summary>
        /// 集市账号：一个组织一个，存其检索
        /// </summary>
        private class Account
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public Dictionary<int, JsonNode> Searches { get; } = new Dictionary<int, JsonNode>();
        }
    }
}
