/*
 * Runs a query through generic DBRecord items and turns each row into a KeyItem built from the
 * named id and name columns. A failed load gives an empty list, and a missing column gives 0 or an
 * empty string through getInt and getString.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using DBItemList = CMN.DBItem<CMN.DBRecord.Item>.List_t;

public class KeyItemLoader
{
    static public List<KeyItem> Load(string query, System.Data.IDbConnection conn, string idField, string nameField)
    {
        List<KeyItem> result = new List<KeyItem>();
        DBItemList ls = new DBItemList();
        if (CMN.DBItem<CMN.DBRecord.Item>.LoadList(query.QueryCommand(conn), ls))
        {
            foreach (CMN.DBRecord.Item item in ls)
            {
                KeyItem ki = new KeyItem(item.getInt(idField), item.getString(nameField));
                result.Add(ki);
            }
        }
        return result;
    }

}
