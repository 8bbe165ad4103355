// Stand-in for the Crystal Reports designer program (crw32.exe): its add-in menu (save, save as, preview, translate,
// log off) calls the report add-in (014); the add-in's dialogs are answered from the queued "dialog" commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using cscB1CRAddIn;

namespace crw32
{
    /// <summary>
    /// Commands, one an argument: save | saveas | preview | translate | logoff | dialog &lt;control&gt; [&lt;value&gt;].
    /// "dialog" queues an answer for the add-in's next dialog: a control (by name or text) gets the value
    /// (a list item is selected, a checked list's item checked too), or without a value the button is pressed.
    /// A dialog with no queued answer left is cancelled. Each command prints one line "crw32: &lt;command&gt;: &lt;result&gt;".
    /// </summary>
    public static class AddInCommands
    {
        static readonly Queue<string[]> answers = new Queue<string[]>();
        static Form seen;

        public static void Run(string file, IEnumerable<string> commands)
        {
            // The client runs inside this process here: it reads no commands of its own.
            Console.SetIn(new Silent());
            var ui = new SAPbouiCOM.EvbetixGuiApi();
            ui.Connect("crw32");
            SAPbouiCOM.CrystalReportForm.Install(ui.GetApplication());
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                try { Answer(); }
                catch (Exception exc) { Console.WriteLine("crw32: dialog: " + exc.Message); }
            };
            timer.Start();
            using (B1CRAddIn addIn = new B1CRAddIn())
            {
                foreach (string command in commands)
                {
                    string[] w = command.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
                    string result = "done";
                    try
                    {
                        switch (w.Length == 0 ? "" : w[0])
                        {
                            case "dialog": answers.Enqueue(w.Skip(1).ToArray()); result = "queued"; break;
                            case "save": result = "returned " + addIn.Save(file); break;
                            case "saveas": result = "returned " + addIn.SaveAs(file); break;
                            case "preview": addIn.Preview(file); break;
                            case "translate": addIn.Translate(); break;
                            case "logoff": addIn.Logoff(); break;
                            default: result = "unknown command; commands: save | saveas | preview | translate | logoff | dialog <control> [<value>]"; break;
                        }
                    }
                    catch (CancelException)
                    {
                        result = "cancelled";
                    }
                    catch (Exception exc)
                    {
                        result = exc.GetType().Name + ": " + exc.Message;
                    }
                    Console.WriteLine("crw32: " + command + ": " + result);
                }
            }
            timer.Stop();
        }

        /// <summary>Applies the next queued answer to the open dialog, or cancels it when none is left.</summary>
        static void Answer()
        {
            Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            if (dialog == null)
            {
                return;
            }
            if (dialog != seen)
            {
                seen = dialog;
                // a message box draws its text itself (Mono keeps it in msgbox_text)
                object message = dialog.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.GetValue(dialog);
                Console.WriteLine("crw32: dialog '" + dialog.Text + "': " + (message != null ? message + " | " : "") + string.Join(" | ", All(dialog).Where(c => c.Text.Length > 0).Select(c => c.Text)));
            }
            if (answers.Count == 0)
            {
                Console.WriteLine("crw32: dialog '" + dialog.Text + "' cancelled");
                dialog.DialogResult = DialogResult.Cancel;
                return;
            }
            string[] a = answers.Dequeue();
            Control c = All(dialog).FirstOrDefault(x => x.Name == a[0] || x.Text == a[0]);
            if (c == null)
            {
                Console.WriteLine("crw32: dialog '" + dialog.Text + "' has no " + a[0]);
            }
            else if (a.Length == 1)
            {
                ((IButtonControl)c).PerformClick();
            }
            else if (c is ListBox || c is ComboBox)
            {
                int i = c is ListBox ? ((ListBox)c).FindStringExact(a[1]) : ((ComboBox)c).FindStringExact(a[1]);
                if (i < 0) Console.WriteLine("crw32: dialog '" + dialog.Text + "': " + a[0] + " has no item " + a[1]);
                else ((ListControl)c).SelectedIndex = i;
                if (i >= 0) (c as CheckedListBox)?.SetItemChecked(i, true);
            }
            else
            {
                c.Text = a[1];
            }
        }

        static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control d in All(c))
                {
                    yield return d;
                }
            }
        }

        class Silent : TextReader
        {
            public override string ReadLine()
            {
                Thread.Sleep(Timeout.Infinite);
                return null;
            }
        }
    }
}
