using System;
using System.Collections.Generic;
using System.Data;
using DBMapper;

namespace Sql
{
    /// <summary>
    /// A row of DBTable() with an id. Its history is not kept unless GetHistoryType is overridden.
    /// </summary>
    public class IdObject<T> : BaseObject<T>, HistoryObject where T : IdObject<T>, new()
    {
        protected uint id_ = 0;

        public uint Id
        {
            get { return id_; }
        }

        public override uint GetId()
        {
            return id_;
        }

        public override bool Read(IDataReader r)
        {
            if (!ReadFields(r))
                return false;
            id_ = getUInt("id");
            return true;
        }

        protected virtual string DBTable()
        {
            return "";
        }

        /// <summary>
        /// Inserts the record's fields into DBTable(), one parameter per value, and takes the new
        /// row's id. On failure the message goes to err.
        /// </summary>
        public bool DBCreate(IDbConnection conn, IDbTransaction tran, ref string err)
        {
            try
            {
                IDbCommand cmd = DBData.DB.QueryCommand("", conn, tran);
                List<string> names = new List<string>(), values = new List<string>();
                foreach (KeyValuePair<string, object> field in this)
                {
                    IDbDataParameter p = cmd.CreateParameter();
                    p.ParameterName = "@p" + values.Count;
                    p.Value = Value(field.Value) ?? DBNull.Value;
                    cmd.Parameters.Add(p);
                    names.Add("`" + field.Key + "`");
                    values.Add(p.ParameterName);
                }
                cmd.CommandText = string.Format("insert into `{0}` ({1}) values ({2}); select last_insert_id()",
                    DBTable(), string.Join(", ", names), string.Join(", ", values));
                id_ = Convert.ToUInt32(cmd.ExecuteScalar());
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// A field's value as it is written: a DTime as its DateTime.
        /// </summary>
        static object Value(object field)
        {
            return field is DTime ? (field as DTime).Value : field;
        }

        public virtual uint GetHistoryType()
        {
            return 0;
        }

        public virtual uint GetHistoryId()
        {
            return id_;
        }

        public virtual int GetHistoryRefValue()
        {
            return 0;
        }

        /// <summary>
        /// The fields as "name&lt;=&gt;value" pairs joined by "&lt;;&gt;", which
        /// HistoryRecord.DefaultDecoder.Text shows as "name: value" lines.
        /// </summary>
        public virtual string GetHistoryValue()
        {
            List<string> pairs = new List<string>();
            foreach (KeyValuePair<string, object> field in this)
                pairs.Add(field.Key + "<=>" + Value(field.Value));
            return string.Join("<;>", pairs);
        }
    }
}
