/*
 * Sets display properties on H5 card controls as they are created: the image controls get fixed
 * icon paths, the count and more links get an inline CSS style, and the refresh button gets a
 * style key. Keys are upper-cased before matching; other controls are left untouched.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.JSON;
using System.ComponentModel;

namespace Kingdee.K3.SCM.PurSupply.Business.PlugIn.Card
{
    /// <summary>
    /// 供应商推荐H5卡片功能
    /// </summary>
    [Description("供应商推荐H5卡片功能")]
    public class SupplyH5CardBuilder:AbstractDynamicWebFormBuilderPlugIn
    {
        /// <summary>
        /// 重载父类的创建控制事件
        /// </summary>
        /// <param name="e">事件参数</param>
        public override void CreateControl(CreateControlEventArgs e)
        {
            string key = e.ControlAppearance.Key.ToUpper();
            // Created on every call but filled and serialized only for the link cases, which all
            // share the same font and right alignment.
            JSONObject inline = new JSONObject();
            switch (key)
            {
                case "FIMGUSER":
                    e.Control["src"] = "images/biz/default/MainConsole/H5CardLayout/ic_user.png";
                    break;
                case "FIMGNOTES":
                    e.Control["src"] = "images/biz/default/MainConsole/H5CardLayout/ic_notes.png";
                    break;
                case "FIMGMONEY":
                    e.Control["src"] = "images/biz/default/MainConsole/H5CardLayout/ic_money.png";
                    break;
                case "FLINKRECOMMENDCOUNT":
                case "FLINKLOOKCOUNT":
                case "FLINKADDCOUNT":
                case "FLINKMORE":
                    inline["font-size"] = "14.25px";
                    inline["font-family"] = "'Microsoft YaHei',SimHei";
                    inline["text-align"] = "right";
                    // The style object is stored as a JSON string rather than as a nested object.
                    e.Control["InlineStyle"] = inline.ToJSONString();
                    break;
                //刷新按钮设置背景
                case "FBTNREFRESH":
                    e.Control["setStylekey"] = "kd-h5cardconsole-refreshbtn";
                    break;
            }
        }
    }
}
