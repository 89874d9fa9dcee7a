/*
 * Talks to the supply market for the current organisation. The organisation row is read from the
 * account database and replaced by its parent when it has one, and that id and name are posted to
 * the token endpoint. The token is formatted into the card-data URL, whose reply carries the card
 * counts. A token refusal throws, while GetSupplyCardData turns any failure into a log entry and
 * null.
 */
using Kingdee.BOS;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.JSON;
using Kingdee.BOS.Log;
using Kingdee.BOS.Orm.DataEntity;
using Kingdee.BOS.ServiceHelper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.K3.SCM.PurSupply.Business.PlugIn.Helper
{
    /// <summary>
    /// 供需集市的公共方法
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// 获取当前组织的上级组织，没有上级时为其本身
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <returns>含 Id、Name 的组织，找不到时为 null</returns>
        public static DynamicObject GetParentOrgUser(Context ctx)
        {
            // With no row for the current organisation, org is null, parentId becomes 0 and null
            // is returned.
            DynamicObject org = GetOrganization(ctx, ctx.CurrentOrganizationInfo.ID);
            // Example: organisation 101 has FPARENTORGID 1, so the row of 1 is read; a top
            // organisation with 0 keeps itself. Only one level up is looked at.
            long parentId = org == null ? 0 : Convert.ToInt64(org["FPARENTORGID"]);
            if (parentId != 0)
            {
                org = GetOrganization(ctx, parentId);
            }
            // Also reached when the parent id names an organisation that has no row.
            if (org == null)
            {
                return null;
            }
            DynamicObject user = new DynamicObject();
            user["Id"] = org["FORGID"];
            user["Name"] = org["FNAME"];
            return user;
        }

        /// <summary>
        /// 以上级组织向供需集市获取令牌；集市拒绝时抛出带其消息的异常
        /// </summary>
        /// <param name="ctx">上下文</param>
        /// <returns>令牌</returns>
        public static string GetSupplyMarketToken(Context ctx)
        {
            DynamicObject org = GetParentOrgUser(ctx);
            JSONObject body = new JSONObject();
            body["orgId"] = org["Id"];
            body["orgName"] = org["Name"];
            // The token request has a 15 second limit; a failed request or timeout throws out of
            // this method.
            JSONObject result = JSONObject.Parse(HttpsHelper.Post(ConfigHelper.GetConfigHelper().TokenAPIUrl, body.ToJSONString(), 15000));
            // A missing flag counts as false, so a reply without it is treated as a refusal.
            if (!Convert.ToBoolean(HttpsHelper.GetWebApiResultValue(result, "flag") ?? false))
            {
                throw new Exception(Convert.ToString(HttpsHelper.GetWebApiResultValue(result, "message")));
            }
            return Convert.ToString(HttpsHelper.GetWebApiResultValue(result, "token"));
        }

        /// <summary>
        /// 获取卡片数据（recommend、collection、toContact）；拒绝或失败时记日志并返回 null
        /// </summary>
        /// <param name="ctx">上下文</param>
        public static JSONObject GetSupplyCardData(Context ctx)
        {
            try
            {
                // The token fills {0} of the configured URL; a token refusal throws here and is
                // caught below, giving null.
                string url = string.Format(ConfigHelper.GetConfigHelper().CardDataAPIUrl, GetSupplyMarketToken(ctx));
                JSONObject result = JSONObject.Parse(HttpsHelper.Post(url, "{}", 15000));
                if (Convert.ToBoolean(HttpsHelper.GetWebApiResultValue(result, "flag") ?? false))
                {
                    return result;
                }
                Logger.Info("SCM", "Supply market refused the card data: " + HttpsHelper.GetWebApiResultValue(result, "message"));
            }
            catch (Exception ex)
            {
                // Catches every failure alike: token refusal, HTTP error, timeout or unparsable
                // reply.
                Logger.Error("SCM", "Kingdee.K3.SCM.PurSupply.Business.PlugIn.Helper.Common,GetSupplyCardData", ex);
            }
            return null;
        }

        /// <summary>
        /// 按组织内码读取组织
        /// </summary>
        private static DynamicObject GetOrganization(Context ctx, long orgId)
        {
            // The organisation id is bound as a named parameter rather than written into the
            // filter text.
            QueryBuilderParemeter para = new QueryBuilderParemeter()
            {
                FormId = "ORG_Organizations",
                FilterClauseWihtKey = "FORGID=@orgId",
                SelectItems = SelectorItemInfo.CreateItems("FORGID", "FNAME", "FPARENTORGID")
            };
            Dictionary<string, object> parameters = new Dictionary<string, object> { { "@orgId", orgId } };
            // FirstOrDefault gives null when no row matches the id.
            return QueryServiceHelper.GetDynamicObjectCollection(ctx, para, parameters).FirstOrDefault();
        }
    }
}
