/*
 * A string-keyed dictionary of loosely typed values with typed getters that convert on read and
 * fall back to a default when the key is absent or its value is null. A dotted name such as "a.b"
 * is split once at the first dot, and the head is handed to getIRecord; that returns null here, so
 * dotted lookups yield null unless a subclass overrides it. A "check list" is a string whose
 * characters '0' or '1' act as flags by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CMN
{
    public class Record : Dictionary<string, object>, Utils.IRecord
    {

        /// <summary>
        /// Arguments are read as alternating name and value, so Create("a", 1, "b", 2) gives a → 1
        /// and b → 2; a repeated name keeps its last value.
        /// </summary>
        static public Record Create(params object[] values)
        {
            Record r = new Record();
            for (int i = 0; i < values.Length; i += 2)
                r[values[i] as String] = values[i + 1];
            return r;
        }

        public string[] keys()
        {
            return Keys.ToArray();
        }
        /// <summary>
        /// The target is cleared first. Field names are split on commas and spaces. With skip true
        /// the listed fields are left out; with skip false only the listed fields are copied. For
        /// example, with fields "a,b" and skip false, only a and b reach the target.
        /// </summary>
        static public void copy(Record from, Record to, string fields = null, bool skip = true)
        {
            to.Clear();
            string[] expl = fields == null ? null : fields.Split(new char[] { ',', ' ' });
            foreach (string param in from.Keys)
            {
                if (expl != null && (skip == expl.Contains(param)))
                    continue;
                // Only the stored value is assigned, so an object held in a field ends up
                // referenced by both records.
                to[param] = from[param];
            }
        }

        /// <summary>
        /// Hook for dotted member names: returns the nested record for the part before the dot, or
        /// null.
        /// </summary>
        public virtual Utils.IRecord getIRecord(string member)
        {
            return null;
        }

        /// <summary>
        /// Example: "addr.city.name" gives ["addr", "city.name"], and "name" gives ["name"]. Only
        /// the first dot splits, so a deeper path is resolved one level at a time through the
        /// nested record's get.
        /// </summary>
        static public string[] SplitMemberNames(string member)
        {
            string[] splits = member.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries);

            if (splits == null || splits.Length <= 1)
                return splits;

            return new string[] { splits[0], member.Substring(splits[0].Length + 1) };
        }

        public object get(string member)
        {
            string[] splits = SplitMemberNames(member);

            // Plain names are looked up directly; a missing key gives null rather than throwing.
            if (splits == null || splits.Length == 1)
                return ContainsKey(member) ? this[member] : null;
            else
            {
                // A dotted name resolves through the nested record, and a missing nested record
                // gives null.
                Utils.IRecord ir = getIRecord(splits[0]);
                if (ir != null)
                    return ir.get(splits[1]);

                return null;
            }
        }

        public void set(string member, object value) { this[member] = value; }


        /// <summary>
        /// Stored values of other numeric types, or numeric strings, are converted with Convert;
        /// only a missing key or a null value gives the default.
        /// </summary>
        public uint getUInt(string member, uint def) { object o = get(member); return o == null ? def : Convert.ToUInt32(o); }
        public uint getUInt(string member) { return getUInt(member, 0); }
        public ulong getULong(string member, ulong def) { object o = get(member); return o == null ? def : Convert.ToUInt64(o); }
        public ulong getULong(string member) { return getULong(member, 0); }
        public int getInt(string member, int def) { object o = get(member); return o == null ? def : Convert.ToInt32(o); }
        public int getInt(string member) { return getInt(member, 0); }


        public byte[] getBlob(string member)
        {
            object o = get(member);
            // The value is cast directly, so null gives null and any other type throws
            // InvalidCastException.
            byte[] b = (byte[])o;
            return b;
        }

        public bool getCheckListValue(string member, int index)
        {
            string value = getString(member);
            // An index outside the string, including a negative one, reads as false rather than
            // throwing.
            return (value.Length > index && index >= 0 && value[index] == '1');
        }

        public void setCheckListValue(string member, int index, bool val)
        {
            string value = getString(member);
            set(member, addCheckListValue(value, index, val));
        }

        /// <summary>
        /// Pads with '0' up to the index and then replaces that one character. Example: value "10",
        /// index 4, val true pads to "10000", keeps "1000", appends '1' and gives "10001". A
        /// negative index returns null, which setCheckListValue then stores.
        /// </summary>
        static public string addCheckListValue(string value, int index, bool val)
        {
            if (index < 0) return null;

            if (index >= value.Length)
                value += new String('0', index - value.Length + 1);

            string newValue = "";
            if (index > 0)
                newValue += value.Substring(0, index);
            newValue += (val ? '1' : '0');
            if (index < value.Length - 1)
                newValue += value.Substring(index + 1);
            return newValue;
        }


        static public bool asCheckListValue(object o, int index)
        {
            string value = asString(o);
            return (value.Length > index && index >= 0 && value[index] == '1');
        }


        public string getString(string member) { object o = get(member); return asString(o); }
        /// <summary>
        /// Null gives an empty string, but a non-string value gives null because of the as-cast.
        /// </summary>
        static public string asString(object o) { return o == null ? "" : o as string; }

        /// <summary>
        /// Only DTime instances pass; DBRecord converts database DateTime values to DTime when it
        /// reads them.
        /// </summary>
        static public DTime asDate(object val) { return val as DTime; }

        public DTime getDate(string member)
        {
            object o = get(member);
            return asDate(o);
        }

        public DateTime? getDateTime(string member)
        {
            object o = get(member);
            // Unboxing cast: null gives null, and otherwise the stored value must be a boxed
            // DateTime.
            return (DateTime?)o;
        }

        /// <summary>
        /// True only when the value converts to exactly 1, so 2 reads as false, as does a missing
        /// value.
        /// </summary>
        static public bool asBool(object o) { return o != null && Convert.ToUInt32(o) == 1; }

        public bool getBool(string member)
        {
            object o = get(member);
            return asBool(o);
        }

        /// <summary>
        /// Converted through double and then narrowed to float.
        /// </summary>
        public float getFloat(string member, float def) { object o = get(member); return o == null ? def : (float)Convert.ToDouble(o); }
        public float getFloat(string member) { return getFloat(member, 0); }
        public double getDouble(string member, double def) { object o = get(member); return o == null ? def : Convert.ToDouble(o); }
        public double getDouble(string member) { return getDouble(member, 0); }
        /// <summary>
        /// Null matches only null. Otherwise the stored object's Equals decides, so a boxed int 1
        /// does not equal a long 1.
        /// </summary>
        public bool equals(string member, object value) { return (get(member) == null && value == null) || (get(member) != null && get(member).Equals(value)); }
    }
}
