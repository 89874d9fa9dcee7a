// Stand-in for the host platform's SDK: views, models and controls. Each records what a plug-in
// sets on it, so that the host and its callers can read it back.
using HostSdk;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Util;
using System.Collections.Generic;

namespace Kingdee.BOS.Core.DynamicForm
{
    public enum ShowType
    {
        Default,
        MainNewTabPage
    }

    public enum MessageBoxType
    {
        Notice
    }

    public class OpenStyle
    {
        public ShowType ShowType { get; set; }
    }

    /// <summary>
    /// 打开表单的参数
    /// </summary>
    public class DynamicFormShowParameter
    {
        public string FormId { get; set; }
        public OpenStyle OpenStyle { get; } = new OpenStyle();
        public Dictionary<string, object> CustomParams { get; } = new Dictionary<string, object>();
    }

    /// <summary>
    /// 表单被打开时的参数
    /// </summary>
    public class DynamicFormOpenParameter
    {
        public string FormId { get; set; }
        public Dictionary<string, object> CustomParams { get; } = new Dictionary<string, object>();

        public object GetCustomParameter(string key)
        {
            object value;
            return this.CustomParams.TryGetValue(key, out value) ? value : null;
        }
    }

    /// <summary>
    /// 表单模型
    /// </summary>
    public class DynamicFormModel
    {
        public DynamicFormOpenParameter OpenParameter { get; set; }
    }

    /// <summary>
    /// 表单视图
    /// </summary>
    public class DynamicFormView
    {
        public Context Context { get; set; }
        public DynamicFormModel Model { get; set; }
        public Dictionary<string, Control> Controls { get; } = new Dictionary<string, Control>();
        public LocaleValue FormTitle { get; private set; }
        public List<(string Text, MessageBoxType Type)> Messages { get; } = new List<(string Text, MessageBoxType Type)>();
        public List<KeyValuePair<string, object>> Actions { get; } = new List<KeyValuePair<string, object>>();
        public List<(DynamicFormShowParameter Parameter, DynamicFormView View)> ShownForms { get; } = new List<(DynamicFormShowParameter Parameter, DynamicFormView View)>();

        public DynamicFormOpenParameter OpenParameter
        {
            get { return this.Model.OpenParameter; }
        }

        /// <summary>
        /// The control under key, or null where the form has none.
        /// </summary>
        public Control GetControl(string key)
        {
            return this.GetControl<Control>(key);
        }

        public T GetControl<T>(string key) where T : Control
        {
            Control control;
            return this.Controls.TryGetValue(key, out control) ? (T)control : null;
        }

        public void ShowMessage(string message, MessageBoxType type = MessageBoxType.Notice)
        {
            this.Messages.Add((message, type));
        }

        public void SetFormTitle(LocaleValue title)
        {
            this.FormTitle = title;
        }

        public void AddAction(string actionName, object data)
        {
            this.Actions.Add(new KeyValuePair<string, object>(actionName, data));
        }

        /// <summary>
        /// Opens the form through the host, with the custom parameters as its open parameters.
        /// </summary>
        public void ShowForm(DynamicFormShowParameter parameter)
        {
            this.ShownForms.Add((parameter, FormHost.Open(this.Context, parameter.FormId, parameter.CustomParams).View));
        }
    }
}

namespace Kingdee.BOS.Core.Bill
{
    /// <summary>
    /// 单据模型：表头与分录字段的值
    /// </summary>
    public class BillModel : Kingdee.BOS.Core.DynamicForm.DynamicFormModel
    {
        private readonly List<string> fields;
        private readonly Dictionary<(string, int), object> values = new Dictionary<(string, int), object>();

        public BillModel(List<string> fields)
        {
            this.fields = fields;
        }

        /// <summary>
        /// The value of a head field, or of an entry field in the given row. A key that the form
        /// has no field for throws.
        /// </summary>
        public object GetValue(string key, int row = -1)
        {
            object value;
            return this.values.TryGetValue((this.Field(key), row), out value) ? value : null;
        }

        public void SetValue(string key, object value, int row = -1)
        {
            this.values[(this.Field(key), row)] = value;
        }

        private string Field(string key)
        {
            if (!this.fields.Contains(key))
            {
                throw new KeyNotFoundException("The form has no field " + key);
            }
            return key;
        }
    }
}

namespace Kingdee.BOS.Core.List
{
    public class ListSelectedRow
    {
        public Dictionary<string, string> FieldValues { get; } = new Dictionary<string, string>();
    }

    public class ListSelectedRowCollection : List<ListSelectedRow>
    {
    }

    /// <summary>
    /// 列表视图
    /// </summary>
    public class ListView : Kingdee.BOS.Core.DynamicForm.DynamicFormView
    {
        public ListSelectedRowCollection SelectedRowsInfo { get; } = new ListSelectedRowCollection();
    }
}

namespace Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel
{
    /// <summary>
    /// 控件
    /// </summary>
    public class Control
    {
        /// <summary>
        /// What the builder plug-ins set in CreateControl.
        /// </summary>
        public Dictionary<string, object> Built { get; } = new Dictionary<string, object>();
        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        public List<(string Method, object[] Args)> InvokedMethods { get; } = new List<(string Method, object[] Args)>();
        public string Text { get; set; }

        public void SetCustomPropertyValue(string name, object value)
        {
            this.Properties[name] = value;
        }

        public void InvokeControlMethod(string method, params object[] args)
        {
            this.InvokedMethods.Add((method, args));
        }
    }

    public class Button : Control
    {
    }

    /// <summary>
    /// 分录表格
    /// </summary>
    public class EntryGrid : Control
    {
        public int[] SelectedRows { get; set; } = new int[0];

        public int[] GetSelectedRows()
        {
            return this.SelectedRows;
        }
    }
}
