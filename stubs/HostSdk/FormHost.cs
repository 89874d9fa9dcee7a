// Stand-in for the host platform: a plain form host. It opens a form from the metadata that ships
// with the plug-ins (Metadata/<FormId>.json beside them), runs the plug-ins' events in the host's
// order, and lets a caller do what a user does on the form.
using Kingdee.BOS;
using Kingdee.BOS.Core.Bill;
using Kingdee.BOS.Core.Bill.PlugIn;
using Kingdee.BOS.Core.Bill.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm;
using Kingdee.BOS.Core.DynamicForm.PlugIn;
using Kingdee.BOS.Core.DynamicForm.PlugIn.Args;
using Kingdee.BOS.Core.DynamicForm.PlugIn.ControlModel;
using Kingdee.BOS.Core.List;
using Kingdee.BOS.Core.List.PlugIn;
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.JSON;
using Kingdee.BOS.KDThread;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace HostSdk
{
    /// <summary>
    /// 表单宿主：一个打开的表单或列表
    /// </summary>
    public class FormHost
    {
        private readonly FormMetadata metadata;
        private readonly List<AbstractDynamicFormPlugIn> plugIns;
        private readonly bool isList;
        private int actionsDone;

        private FormHost(Context ctx, string formId, Dictionary<string, object> customParams, bool isList)
        {
            this.isList = isList;
            this.metadata = JsonSerializer.Deserialize<FormMetadata>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Metadata", formId + ".json")));
            this.View = isList ? new ListView() : new DynamicFormView();
            this.View.Context = ctx;
            this.View.Model = isList || this.metadata.Fields == null ? new DynamicFormModel() : new BillModel(this.metadata.Fields);
            this.View.Model.OpenParameter = new DynamicFormOpenParameter { FormId = formId };
            foreach (KeyValuePair<string, object> param in customParams ?? new Dictionary<string, object>())
            {
                this.View.OpenParameter.CustomParams[param.Key] = param.Value;
            }
            this.metadata.Controls.ForEach(key => this.View.Controls[key] = new Control());
            this.metadata.Buttons.ForEach(key => this.View.Controls[key] = new Button());
            if (this.metadata.Entity != null)
            {
                this.View.Controls[this.metadata.Entity] = new EntryGrid();
            }

            List<object> created = (isList ? this.metadata.ListPlugIns : this.metadata.PlugIns).Select(name => Activator.CreateInstance(Type.GetType(name, true))).ToList();
            foreach (AbstractDynamicWebFormBuilderPlugIn builder in created.OfType<AbstractDynamicWebFormBuilderPlugIn>())
            {
                foreach (KeyValuePair<string, Control> control in this.View.Controls)
                {
                    builder.CreateControl(new CreateControlEventArgs(new ControlAppearance { Key = control.Key }, control.Value.Built));
                }
            }
            this.plugIns = created.OfType<AbstractDynamicFormPlugIn>().ToList();
            this.plugIns.ForEach(p => p.View = this.View);
            this.plugIns.ForEach(p => p.OnInitialize(new InitializeEventArgs()));
            this.plugIns.OfType<AbstractBillPlugIn>().ToList().ForEach(p => p.OnBillInitialize(new BillInitializeEventArgs()));
            this.plugIns.ForEach(p => p.OnLoad(EventArgs.Empty));
            this.plugIns.ForEach(p => p.AfterBindData(EventArgs.Empty));
        }

        public DynamicFormView View { get; private set; }

        public BillModel Model
        {
            get { return (BillModel)this.View.Model; }
        }

        /// <summary>
        /// Opens a form or a bill by its FormId.
        /// </summary>
        public static FormHost Open(Context ctx, string formId, Dictionary<string, object> customParams = null)
        {
            return new FormHost(ctx, formId, customParams, false);
        }

        /// <summary>
        /// Opens the list of a form by its FormId.
        /// </summary>
        public static FormHost OpenList(Context ctx, string formId)
        {
            return new FormHost(ctx, formId, null, true);
        }

        public void ClickButton(string key)
        {
            this.Require(this.metadata.Buttons, key);
            this.plugIns.ForEach(p => p.ButtonClick(new ButtonClickEventArgs(key)));
        }

        /// <summary>
        /// Clicks a toolbar item: BarItemClick on a list, EntryBarItemClick on a bill's entry toolbar.
        /// </summary>
        public void ClickBarItem(string key)
        {
            this.Require(this.isList ? this.metadata.ListBarItems : this.metadata.EntryBarItems, key);
            this.plugIns.OfType<AbstractListPlugIn>().ToList().ForEach(p => p.BarItemClick(new BarItemClickEventArgs(key)));
            this.plugIns.OfType<AbstractBillPlugIn>().ToList().ForEach(p => p.EntryBarItemClick(new BarItemClickEventArgs(key)));
        }

        /// <summary>
        /// Selects list rows by bill id and entry id; a null entry id selects a bill head only.
        /// </summary>
        public void SelectListRows(params (string BillId, string EntryId)[] rows)
        {
            ListSelectedRowCollection selected = ((ListView)this.View).SelectedRowsInfo;
            selected.Clear();
            foreach ((string BillId, string EntryId) row in rows)
            {
                ListSelectedRow listRow = new ListSelectedRow();
                listRow.FieldValues["FBillHead"] = row.BillId;
                if (row.EntryId != null)
                {
                    listRow.FieldValues["FEntity"] = row.EntryId;
                }
                selected.Add(listRow);
            }
        }

        public void SelectEntryRows(params int[] rows)
        {
            this.View.GetControl<EntryGrid>(this.metadata.Entity).SelectedRows = rows;
        }

        /// <summary>
        /// One tick of the form's timer. A real timer's next tick comes long after the work that a
        /// tick queued, so the host waits for that work before it returns.
        /// </summary>
        public void Tick()
        {
            this.plugIns.ForEach(p => p.OnTimerElapsed(EventArgs.Empty));
            MainWorker.WaitQueued();
        }

        /// <summary>
        /// Carries out the fireCustomRequest actions queued since the last call: CustomEvents with
        /// each one's key.
        /// </summary>
        public void RunCustomRequests()
        {
            while (this.actionsDone < this.View.Actions.Count)
            {
                KeyValuePair<string, object> action = this.View.Actions[this.actionsDone++];
                if (action.Key == "fireCustomRequest")
                {
                    string key = Convert.ToString(((JSONObject)action.Value)["key"]);
                    this.plugIns.ForEach(p => p.CustomEvents(new CustomEventsArgs(key)));
                }
            }
        }

        private void Require(List<string> keys, string key)
        {
            if (!keys.Contains(key))
            {
                throw new ArgumentException("Form " + this.metadata.FormId + " has no item " + key);
            }
        }

        /// <summary>
        /// 表单元数据
        /// </summary>
        private class FormMetadata
        {
            public string FormId { get; set; }
            public List<string> PlugIns { get; set; } = new List<string>();
            public List<string> Controls { get; set; } = new List<string>();
            public List<string> Buttons { get; set; } = new List<string>();
            public string Entity { get; set; }
            public List<string> EntryBarItems { get; set; } = new List<string>();
            public List<string> Fields { get; set; }
            public List<string> ListPlugIns { get; set; } = new List<string>();
            public List<string> ListBarItems { get; set; } = new List<string>();
        }
    }
}
