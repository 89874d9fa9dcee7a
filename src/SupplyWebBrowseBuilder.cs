/*
 * When the web form builds its controls, the panel keyed FPanelWebBrowse gets its client control
 * type set to kdwebbrowser before the base builder runs; other controls pass through unchanged.
 */
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Util;
using System;
using System.ComponentModel;

namespace Kingdee.K3.SCM.PurSupply.Business.PlugIn
{
    [Description("供应商推荐表单构建插件")]
    public class SupplyWebBrowseBuilder : AbstractDynamicWebFormBuilderPlugIn
    {
        public override void CreateControl(CreateControlEventArgs e)
        {
            if (e.ControlAppearance.Key.Equals("FPanelWebBrowse"))
            {
                e.Control["xtype"] = "kdwebbrowser";
            }
            base.CreateControl(e);
        }
    }



}
