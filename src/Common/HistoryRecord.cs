/*
 * Writes and reads rows of the "history" table, each tying a value to an object type, an object
 * id, a user and a reference value. A value longer than 245 characters is written as several rows,
 * and every chunk but the last ends in "<->". The private Load joins such rows again per type and
 * id and returns only the latest merged record of each object. DefaultDecoder runs a Load per
 * object type and merges the results by record date, and its Text turns the "<=>" and "<;>"
 * separators into readable text.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Sql;

namespace Common
{
    public class HistoryRecord : IdObject<HistoryRecord>
    {
        /// <summary>
        /// Optional display names per object type, shared by every record and read by
        /// DefaultDecoder's constructor. When it is null or lacks a type, ObjectTypeName shows the
        /// type number.
        /// </summary>
        static public Dictionary<uint, string> NameDict = null;

        public string ObjectTypeName
        {
            get { return NameDict == null || !NameDict.ContainsKey(ObjectType) ? ObjectType.ToString() : NameDict[ObjectType];}
        }

        public HistoryRecord()
        {
        }

        protected override string DBTable()
        {
            return "history";
        }

        static public bool RemoveItem(HistoryObject obj, System.Data.IDbConnection conn, System.Data.IDbTransaction tran, ref string err)
        {
            bool retVal;

            // Object type 0 means the object keeps no history, so nothing is written and the call
            // reports success.
            if (obj.GetHistoryType() == 0)
                retVal = true;
            else
            {
                // The removal is recorded as one row with a null value for the current user.
                HistoryRecord hr = new HistoryRecord(obj.GetHistoryId(), obj.GetHistoryType(), null, CMN.User.Current.Id, obj.GetHistoryRefValue());
                retVal = hr.DBCreate(conn, tran, ref err);
            }

            return retVal;
        }

        static public bool UpdateItem(HistoryObject obj, System.Data.IDbConnection conn, System.Data.IDbTransaction tran, ref string err)
        {
            bool retVal;

            if (obj.GetHistoryType() == 0)
                retVal = true;
            else
            {
                string value = obj.GetHistoryValue();
                retVal = UpdateItem(conn, tran, ref err, obj.GetHistoryId(), obj.GetHistoryType(), value, obj.GetHistoryRefValue());
            }

            return retVal;
        }

        /// <summary>
        /// objectValue must not be null, since its Length is read even for the first chunk.
        /// </summary>
        static public bool UpdateItem(System.Data.IDbConnection conn, System.Data.IDbTransaction tran, ref string err, uint objectId, uint objectType, string objectValue, int refValue)
        {
            List<string> data = new List<string>();

            string value = objectValue;

            // Cuts the value into 245-character chunks. For example, 600 characters gives chunks
            // of 245, 245 and 110, and an empty value gives one empty chunk.
            for (int i = 0; i == 0 || i < value.Length; i += 245)
            {
                if (i + 245 > value.Length)
                    data.Add(value.Substring(i));
                else
                    data.Add(value.Substring(i, 245));
            }

            bool retVal = false;

            // The loop stops at the first failed insert and returns false. Rows inserted before
            // the failure are not removed here.
            for (int i = 0; i < data.Count; ++i)
            {
                HistoryRecord hr = new HistoryRecord(objectId, objectType,
                                         data.Count > 1 && i < data.Count - 1 ? data[i] + "<->" : data[i], CMN.User.Current.Id, refValue);
                retVal = hr.DBCreate(conn, tran, ref err);

                if (!retVal)
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// The daterecord column is not set here.
        /// </summary>
        public HistoryRecord(uint objectId, uint objectType, string objectValue, uint user, int refValue)
        {
            this.set("obj_id", objectId);
            set("obj_type", objectType);
            set("obj_value", objectValue);
            set("userrecord", user);
            set("ref_value", refValue);
        }

        public uint ObjectType
        {
            get { return this.getUInt("obj_type"); }
        }

        public uint ObjectId
        {
            get { return this.getUInt("obj_id"); }
        }

        /// <summary>
        /// Returns the latest record of every object of the given type. A null from or to leaves
        /// that side of the date range open.
        /// </summary>
        static public bool Load(System.Data.IDbConnection conn, uint objectType, DTime from, DTime to, List_t result, string valueFilter)
        {
            string query = "select * from history where obj_type={0} ";
            if (from != null) query += string.Format(" and daterecord>={0} ", SqlMacros.SqlValue(from));
            if (to != null) query += string.Format(" and daterecord<={0} ", SqlMacros.SqlValue(to));
            // Ascending id keeps the chunks of one value in the order they were written, and the
            // merging in the private Load relies on that order.
            query += " order by id asc";
            query = string.Format(query, objectType);

            return Load(conn, query, result, valueFilter); 
        }

        /// <summary>
        /// Same as the overload below, but ref_value must match as well.
        /// </summary>
        static public bool Load(System.Data.IDbConnection conn, uint objectType, uint objectId, int refValue, DTime from, DTime to, string valueFilter, List_t result)
        {
            string query = "select * from history where obj_type={0} and obj_id={1} and ref_value={2} ";
            if (from != null) query += string.Format(" and daterecord>={0} ", SqlMacros.SqlValue(from));
            if (to != null) query += string.Format(" and daterecord<={0} ", SqlMacros.SqlValue(to));
            query += " order by id asc ";
            query = string.Format(query, objectType, objectId, refValue);

            return Load(conn, query, result, valueFilter); 
        }

        static public bool Load(System.Data.IDbConnection conn, uint objectType, uint objectId, DTime from, DTime to, string valueFilter, List_t result)
        {
            // Object id 0 means all objects of the type.
            if (objectId == 0)
                return Load(conn, objectType, from, to, result, valueFilter);
            else
            {
                string query = "select * from history where obj_type={0} and obj_id={1} ";
                if (from != null) query += string.Format(" and daterecord>={0} ", SqlMacros.SqlValue(from));
                if (to != null) query += string.Format(" and daterecord<={0} ", SqlMacros.SqlValue(to));
                query += " order by id asc ";
                query = string.Format(query, objectType, objectId);

                return Load(conn, query, result, valueFilter);
            }
        }

        static private bool Load(System.Data.IDbConnection conn, string query, List_t result, string valueFilter)
        {
            // Rows of one object that come less than 200 ms after the stored record's date count
            // as parts of one write.
            TimeSpan min = new TimeSpan(0, 0, 0, 0, 200);

            List_t list = new List_t();
            bool retVal = LoadList(SqlMacros.QueryCommand(query, conn), list);
            if (retVal)
            {
                Dictionary<string, HistoryRecord> map = new Dictionary<string, HistoryRecord>();
                foreach (HistoryRecord item in list)
                {
                    // There is one entry per object type and id, so only the most recent value of
                    // each object reaches the result.
                    string key = item.ObjectType + "_" + item.ObjectId;
                    if (!map.ContainsKey(key))
                    {
                        map[key] = item;
                    }
                    else if ((item.DateRecord - map[key].DateRecord) < min ||
                                map[key].getString("obj_value").EndsWith("<->"))
                    {
                        // A row is appended when it is under 200 ms after the stored record's date
                        // or the stored value still ends with "<->". Every "<->" in the stored
                        // text is removed first, and the stored record keeps its own date.
                        // Example: a row at 10:00:00.000 ending in "<->" and a row at 10:00:05
                        // merge because of the marker. A third row at 10:01 then replaces the
                        // merged record.
                        string value = map[key].getString("obj_value").Replace("<->", "") + item.getString("obj_value");
                        map[key].set("obj_value", value);
                    }
                    else
                        map[key] = item;
                }

                foreach (HistoryRecord hr in map.Values)
                {
                    // valueFilter must not be null. An empty filter keeps every record; otherwise
                    // the merged value must contain the filter as a case-sensitive substring.
                    if (valueFilter.Length == 0 || hr.getString("obj_value").Contains(valueFilter))
                    {
                        result.Add(hr);
                    }
                }
            }
            return retVal; 
        }

        public uint UserId
        {
            get { return this.getUInt("userrecord", 0); }
        }

        public string UserName
        {
            get
            {
                // The user is looked up on every read, and an unknown user gives an empty name.
                CMN.User user = CMN.User.GetUser(UserId);
                return user == null ? "" : user.Name;
            }
        }

        public DateTime DateRecord
        {
            get { return this.getDate("daterecord").Value; }
        }


        /// <summary>
        /// Describes one history view: how to load its records, how to render one record as text,
        /// and its title.
        /// </summary>
        abstract public class Decoder
        {
            abstract public bool Load(System.Data.IDbConnection conn, List_t result, DTime from, DTime to, uint objectId);
            abstract public string Text(HistoryRecord item);
            abstract public string Title { get; }
        }

        public class DefaultDecoder : Decoder
        {
            private uint[] types_ = new uint[0];
            private string title_ = "";
            public uint ObjectId = 0;
            public string ValueFilter = "";

            public DefaultDecoder(uint[] types, string title)
            {
                types_ = types;
                title_ = title;
                
                // With no types given, every type in NameDict at construction time is loaded.
                // Types added to NameDict later are not picked up.
                if (types_.Length == 0 && NameDict != null)
                {
                    types_ = NameDict.Keys.ToArray();                    
                }
            }

            override public bool Load(System.Data.IDbConnection conn, List_t result, DTime from, DTime to, uint objectId)
            {
                // A nonzero ObjectId field overrides the argument and pins the decoder to one
                // object. When both are 0, all objects of each type are loaded.
                if (this.ObjectId != 0)
                    objectId = this.ObjectId;

                bool retVal = true;
                // Records are grouped by their exact DateRecord, so records of different types can
                // be interleaved by time.
                Dictionary<DateTime, List_t> dict = new Dictionary<DateTime, List_t>();
                foreach (uint type in types_)
                {
                    List_t data = new List_t();
                    retVal = HistoryRecord.Load(conn, type, objectId, from, to, ValueFilter, data);
                    if (retVal)
                    {
                        foreach (HistoryRecord item in data)
                        {
                            if (!dict.ContainsKey(item.DateRecord))
                                dict[item.DateRecord] = new List_t();
                            dict[item.DateRecord].Add(item);
                        }
                    }
                    else
                    {
                        // A failed type stops the loop and leaves result untouched, because result
                        // is filled only after every type has loaded.
                        break;
                    }
                }
                if (retVal)
                {
                    List<DateTime> dtList = dict.Keys.ToList();
                    // Dates ascend. Records that share one date keep the order of types_ and then
                    // their load order.
                    dtList.Sort();
                    foreach (DateTime date in dtList)
                        result.AddRange(dict[date]);
                }
                return retVal;
            }

            override public string Title
            {
                get { return title_; }
            }

            override public string Text(HistoryRecord item)
            {
                string retVal = "";
                if (item != null)
                {
                    uint objectId = item.ObjectId;
                    // "<=>" becomes ": " and "<;>" becomes a line break. For example,
                    // "name<=>A<;>age<=>5" shows as "name: A" and "age: 5" on two lines.
                    string str = item.getString("obj_value").Replace("<=>", ": ").Replace("<;>", "\n");
                    retVal += "id: " + objectId + "\n";
                    retVal += str;
                }

                return retVal;
            }
        }
    }

}
