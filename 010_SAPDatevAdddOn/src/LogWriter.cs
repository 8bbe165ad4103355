/*
 * Wraps one LogWriter_Object held in a static field, so every LogWriter instance writes through
 * whichever writer was created last. The constructor builds the log folder under the roaming
 * application data SAP folder, starts the writer and logs a start message. Each Write method then
 * formats a line with a level tag, the given base name and the calling method's name looked up on
 * the stack, and hands it to the writer's queue. While no writer exists, lines are dropped.
 */
using System;

namespace SAP_Datev_AdddOn
{
    internal class LogWriter
    {
        /// <summary>
        /// Static, so constructing a second LogWriter stops and replaces the writer used by all
        /// instances.
        /// </summary>
        private static LogWriter_Object _Log = null;

        /// <summary>The frame depths that callers hand to WriteError.</summary>
        internal static class Exceptions
        {
            internal static class Messages
            {
                /// <summary>An exception caught and handled by the method that logs it.</summary>
                internal const int Handled = 2;
            }
        }

        private string LogPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SAP");

        /// <summary>
        /// Creates or loads the LogWriter.
        /// </summary>
        /// <param name="CompanyDB"></param>
        /// <param name="ModuleName"></param>
        internal LogWriter(string CompanyDB, string ModuleName)
        {
            try
            {
                // Example: module "M" and database "DB" give <AppData>\SAP\M\DB\Log; a blank or
                // whitespace-only database name puts "DBnotSet" in its place.
                if (!String.IsNullOrWhiteSpace(CompanyDB))
                {
                    LogPath = System.IO.Path.Combine(LogPath, ModuleName, CompanyDB, "Log");
                }
                else
                {
                    LogPath = System.IO.Path.Combine(LogPath, ModuleName, "DBnotSet", "Log");
                }

                CreateLogWriter(LogPath);
                Write("Programmstart wird initialisiert", GetType().Name);
            }
            catch (Exception ex)
            {
                // If this is reached before CreateLogWriter finished, _Log keeps its earlier
                // value; if that is null, later writes are skipped.
                System.Windows.Forms.MessageBox.Show($"Für das SAP B1 AddOn \"{ModuleName}\" konnte der Logwriter nicht initialisiert werden.\nMsg: {ex}", "DATEV AddOn", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Erstellt den LogWriter, wenn vorher noch kein Pfad gesetzt wurde
        /// </summary>
        /// <param name="strPath">Log Path</param>
        /// <param name="strFileName">Optionaler Dateiname</param>
        internal void CreateLogWriter(string strPath, string strFileName = "")
        {
            // Stops any earlier writer before replacing it.
            StopLog();
            _Log = new LogWriter_Object(strPath, strFileName);

            WriteSeparator();
        }

        internal void StopLog()
        {
            if (_Log != null)
            {
                _Log.Stop();
            }
        }

        /// <summary>
        /// Frame counts from GetCurrentFunctionName: 0 is that method, 1 this one, 2 its caller. A
        /// caller that reports on behalf of another method passes 3, as Task_MainData does.
        /// </summary>
        internal virtual void WriteError(Exception ex, string BaseName, int Frame = 2)
        {
            string FName = GetCurrentFunctionName(Frame);

            WriteLine($"FAIL in {BaseName} - {FName}, Msg: {ex.ToString()}");
        }

        internal virtual void WriteError(string Msg, string BaseName, int Frame = 2)
        {
            string FName = GetCurrentFunctionName(Frame);

            WriteLine($"FAIL in {BaseName} - {FName}, Msg: {Msg}");
        }

        internal virtual void FormatError(string Typ, string Msg)
        {
            WriteLine($"INFO - Formatfehler in {Typ} - {Msg}");
        }

        internal virtual void Write(string Message, string BaseName)
        {
            // Frame 2 is the method that called Write, so the constructor's start message is
            // tagged .ctor.
            string FName = GetCurrentFunctionName(2);

            WriteLine($"INFO in {BaseName} - {FName}, Msg: {Message}");
        }

        internal virtual void WriteQuery(string Message, string BaseName)
        {
            string FName = GetCurrentFunctionName(2);

            WriteLine($"SQLQ in {BaseName} - {FName}, Query: {Message}");
        }

        /// <summary>
        /// Called after each new writer is created; the 160 default is passed on in place of the
        /// writer's own default of 80.
        /// </summary>
        internal virtual void WriteSeparator(char Sign = '-', int Lenght = 160)
        {

            if (_Log != null)
            {
                _Log.WriteSeparator(Sign, Lenght);
            }
        }

        /// <summary>
        /// Wird die Logdatei geschrieben
        /// </summary>
        /// <param name="Message"></param>
        private void WriteLine(string Message)
        {
            if (_Log != null)
            {
                _Log.WriteLine(Message);
            }
        }

        /// <summary>
        /// Holt sich den Namen der Funktion die die jeweilige Funktion aufgerufen hat.
        /// </summary>
        /// <param name="frame"></param>
        /// <returns></returns>
        internal string GetCurrentFunctionName(int frame)
        {
            // Builds the current stack and returns the name of the method at the given depth,
            // without its type.
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
            System.Diagnostics.StackFrame sf = st.GetFrame(frame);

            System.Reflection.MethodBase currentMethodName = sf.GetMethod();
            return currentMethodName.Name.ToString();
        }
    }
}
