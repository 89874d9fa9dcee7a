// Stand-in for the host platform's SDK: data rows and the query service, on a SQLite database.
using Kingdee.BOS.Core.Metadata;
using Kingdee.BOS.Core.SqlBuilder;
using Kingdee.BOS.Orm.DataEntity;
using Microsoft.Data.Sqlite;
using System.Collections.Generic;
using System.Linq;

namespace Kingdee.BOS.Orm.DataEntity
{
    /// <summary>
    /// 数据行：按键取值，没有该键时为 null
    /// </summary>
    public class DynamicObject
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string key]
        {
            get
            {
                object value;
                return this.values.TryGetValue(key, out value) ? value : null;
            }
            set { this.values[key] = value; }
        }
    }

    /// <summary>
    /// 数据行集合
    /// </summary>
    public class DynamicObjectCollection : List<DynamicObject>
    {
    }
}

namespace Kingdee.BOS.Core.SqlBuilder
{
    /// <summary>
    /// 查询的字段
    /// </summary>
    public class SelectorItemInfo
    {
        public string Key { get; set; }

        public static List<SelectorItemInfo> CreateItems(params string[] keys)
        {
            return keys.Select(key => new SelectorItemInfo { Key = key }).ToList();
        }
    }
}

namespace Kingdee.BOS.Core.Metadata
{
    /// <summary>
    /// 查询参数：表单、过滤条件与字段
    /// </summary>
    public class QueryBuilderParemeter
    {
        public string FormId { get; set; }
        public string FilterClauseWihtKey { get; set; }
        public List<SelectorItemInfo> SelectItems { get; set; }
    }

    /// <summary>
    /// 控件的外观，CreateControl 用其 Key
    /// </summary>
    public class ControlAppearance
    {
        public string Key { get; set; }
    }
}

namespace Kingdee.BOS.ServiceHelper
{
    /// <summary>
    /// 查询服务
    /// </summary>
    public static class QueryServiceHelper
    {
        /// <summary>
        /// Runs SELECT items FROM FormId WHERE filter on the context's database, binding the
        /// parameters by name. Each row is keyed by the select items exactly as they were written.
        /// An item such as FUnitId.FName reads FName of the row that FUnitId refers to.
        /// </summary>
        public static DynamicObjectCollection GetDynamicObjectCollection(Context ctx, QueryBuilderParemeter para, IDictionary<string, object> parameters)
        {
            DynamicObjectCollection rows = new DynamicObjectCollection();
            using (SqliteConnection connection = new SqliteConnection(ctx.ConnectionString))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = "SELECT " + string.Join(", ", para.SelectItems.Select(item => Column(connection, para.FormId, item.Key))) + " FROM " + para.FormId + " WHERE " + para.FilterClauseWihtKey;
                foreach (KeyValuePair<string, object> parameter in parameters ?? new Dictionary<string, object>())
                {
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                }
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        DynamicObject row = new DynamicObject();
                        for (int i = 0; i < para.SelectItems.Count; i++)
                        {
                            row[para.SelectItems[i].Key] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                        }
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        /// <summary>
        /// The select item as SQL: a reference field.name reads name from the table whose primary key is field.
        /// </summary>
        private static string Column(SqliteConnection connection, string formId, string item)
        {
            int dot = item.IndexOf('.');
            if (dot < 0)
            {
                return item;
            }
            string field = item.Substring(0, dot);
            SqliteCommand find = connection.CreateCommand();
            find.CommandText = "SELECT m.name FROM sqlite_master m, pragma_table_info(m.name) p WHERE m.type = 'table' AND p.pk = 1 AND p.name = $field COLLATE NOCASE";
            find.Parameters.AddWithValue("$field", field);
            string table = (string)find.ExecuteScalar();
            return "(SELECT " + table + "." + item.Substring(dot + 1) + " FROM " + table + " WHERE " + table + "." + field + " = " + formId + "." + field + ")";
        }
    }
}
