using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using Utils.Dialog;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class Helpers
{
    /// <summary>
    /// A connection to the database that ENTERPRISE_DB names (run.sh starts it).
    /// </summary>
    public static MySqlConnection Open()
    {
        MySqlConnection conn = new MySqlConnection(Environment.GetEnvironmentVariable("ENTERPRISE_DB"));
        conn.Open();
        return conn;
    }

    /// <summary>
    /// Raises a control's event as the user's action would, e.g. Fire(box, "OnLeave", EventArgs.Empty).
    /// </summary>
    public static void Fire(Control c, string method, EventArgs e)
    {
        c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { e.GetType() }, null)
            .Invoke(c, new object[] { e });
    }

    /// <summary>
    /// Runs click, answering the date dialog that it opens with answer, then OK.
    /// </summary>
    public static void AnswerDate(Action click, Action<AskDate> answer)
    {
        Timer timer = new Timer();
        timer.Interval = 50;
        timer.Tick += delegate
        {
            AskDate d = Application.OpenForms.OfType<AskDate>().FirstOrDefault();
            if (d != null && d.Visible)
            {
                timer.Stop();
                answer(d);
                d.DialogResult = DialogResult.OK;
            }
        };
        timer.Start();
        click();
        timer.Stop();
    }
}
