/*
 * Sets display properties on card controls as the page builds them: the three image controls get
 * fixed icon paths, and the count, refresh and more links get a hyperlink button style key. Keys
 * are upper-cased before matching, and any other control passes through unchanged.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using System.ComponentModel;

namespace Kingdee.K3.SCM.PurSupply.Business.PlugIn.Card
{
    /// <summary>
    /// 描述
    /// 卡片界面加载事件
    /// </summary>
    [Description("供应商推荐卡片功能Builder")]
    public class SupplyGuiCardBuilder : AbstractDynamicWebFormBuilderPlugIn
    {
        /// <summary>
        /// 重载父类的创建控制事件
        /// </summary>
        /// <param name="e">事件参数</param>
        public override void CreateControl(CreateControlEventArgs e)
        {
            string key = e.ControlAppearance.Key.ToUpper();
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
                // Kept exactly as spelled so it matches the refresh key that SupplyGuiCardEdit
                // checks in ButtonClick.
                case "FLIINKREFRESH":
                case "FLINKMORE":
                    e.Control["stylekey"] = "TextHyperlinkButtonStyle";
                    break;
            }
            base.CreateControl(e);
        }
    }
}
