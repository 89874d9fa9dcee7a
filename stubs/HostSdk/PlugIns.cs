// Stand-in for the host platform's SDK: the plug-in base classes and their event arguments.
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.Metadata;
using System;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.Args
{
    public class InitializeEventArgs : EventArgs
    {
    }

    public class ButtonClickEventArgs : EventArgs
    {
        public ButtonClickEventArgs(string key)
        {
            this.Key = key;
        }

        public string Key { get; private set; }
    }

    public class BarItemClickEventArgs : EventArgs
    {
        public BarItemClickEventArgs(string barItemKey)
        {
            this.BarItemKey = barItemKey;
        }

        public string BarItemKey { get; private set; }
    }

    public class CustomEventsArgs : EventArgs
    {
        public CustomEventsArgs(string key)
        {
            this.Key = key;
        }

        public string Key { get; private set; }
    }

    /// <summary>
    /// 创建控件的参数：Control 是发给客户端的控件属性
    /// </summary>
    public class CreateControlEventArgs : EventArgs
    {
        public CreateControlEventArgs(ControlAppearance controlAppearance, Dictionary<string, object> control)
        {
            this.ControlAppearance = controlAppearance;
            this.Control = control;
        }

        public ControlAppearance ControlAppearance { get; private set; }
        public Dictionary<string, object> Control { get; private set; }
    }
}

namespace Kingdee.BOS.Core.Bill.PlugIn.Args
{
    public class BillInitializeEventArgs : EventArgs
    {
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn
{
    /// <summary>
    /// 动态表单插件
    /// </summary>
    public abstract class AbstractDynamicFormPlugIn
    {
        public DynamicFormView View { get; set; }

        public Context Context
        {
            get { return this.View.Context; }
        }

        public virtual void OnInitialize(InitializeEventArgs e)
        {
        }

        public virtual void OnLoad(EventArgs e)
        {
        }

        public virtual void AfterBindData(EventArgs e)
        {
        }

        public virtual void CustomEvents(CustomEventsArgs e)
        {
        }

        public virtual void OnTimerElapsed(EventArgs e)
        {
        }

        public virtual void ButtonClick(ButtonClickEventArgs e)
        {
        }
    }

    /// <summary>
    /// 表单构建插件：创建控件时调用
    /// </summary>
    public abstract class AbstractDynamicWebFormBuilderPlugIn
    {
        public virtual void CreateControl(CreateControlEventArgs e)
        {
        }
    }
}

namespace Kingdee.BOS.Core.Bill.PlugIn
{
    /// <summary>
    /// 单据插件
    /// </summary>
    public abstract class AbstractBillPlugIn : Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractDynamicFormPlugIn
    {
        public BillModel Model
        {
            get { return (BillModel)this.View.Model; }
        }

        public virtual void OnBillInitialize(BillInitializeEventArgs e)
        {
        }

        public virtual void EntryBarItemClick(BarItemClickEventArgs e)
        {
        }
    }
}

namespace Kingdee.BOS.Core.List.PlugIn
{
    /// <summary>
    /// 列表插件
    /// </summary>
    public abstract class AbstractListPlugIn : Kingdee.BOS.Core.DynamicForm.PlugIn.AbstractDynamicFormPlugIn
    {
        public ListView ListView
        {
            get { return (ListView)this.View; }
        }

        public virtual void BarItemClick(BarItemClickEventArgs e)
        {
        }
    }
}
