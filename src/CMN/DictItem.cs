/*
 * Lookup helpers for rows loaded as DictItem, an id with a "name" column. They find an item or its
 * name by id in a loaded list, and map between ids and positions in a ComboBox that holds such
 * items.
 */
using System.Windows.Forms;

namespace CMN {
  public class DictItem : DBItem<DictItem> {
    public static bool LoadList(System.Data.IDbConnection conn, string query, List_t results) {
      return DBItem<DictItem>.LoadList(conn, query, results);
    }

    public static bool LoadList(sql.database db, string query, List_t results) {
      return LoadList(db.Open, query, results);
    }

    public static DictItem FindItem(uint id, List_t list) {
      foreach (DictItem it in list) {
        if (it.Id == id) {
          return it;
        }
      }
      return null;
    }

    public static string FindName(uint id, List_t list) {
      DictItem it = FindItem(id, list);
      return (it == null ? "" : it.Name);
    }

    /// <summary>
    /// The index counts every combo entry, including entries that are not DictItem, so it matches
    /// cob.Items positions. The result is -1 when no entry has the id.
    /// </summary>
    public static int IndexOf(uint id, ComboBox cob) {
      int index = 0;
      foreach (object item in cob.Items) {
        DictItem it = item as DictItem;
        if (it != null && it.Id == id) {
          return index;
        }
        ++index;
      }
      return -1;
    }

    public static uint IdOf(int index, ComboBox cob) {
      // An index outside the item range throws from the Items indexer, and a non-DictItem entry
      // yields 0.
      DictItem it = cob.Items[index] as DictItem;
      if (it != null) {
        return it.Id;
      }
      return 0;
    }

    public static DictItem Special(uint id, string name) {
      // The item is built in memory only and is not loaded from a database.
      return new DictItem() { Id = id, Name = name };
    }

    public string Name {
      get { return getString("name"); }
      set { set("name", value); }
    }
  }
}
