using System;
using System.IO;

namespace cscB1CRAddIn
{
    /// <summary>
    /// The add-in's entry: the report designer creates it once (the worker then signs on to the company)
    /// and calls it for each of the add-in's commands with the report file it has open. A cancelled dialog
    /// ends a command with CancelException; other refusals with their own exceptions.
    /// </summary>
    public class B1CRAddIn : IDisposable
    {
        private readonly Worker worker = new Worker();

        /// <summary>Saves to the layout the file came from; a new report asks for a name. Returns true when saved as new.</summary>
        public bool Save(string reportFile)
        {
            return Open(reportFile).Save(false);
        }

        public bool SaveAs(string reportFile)
        {
            return Open(reportFile).Save(true);
        }

        public void Preview(string reportFile)
        {
            Open(reportFile).Preview();
        }

        public void Translate()
        {
            worker.Translate();
        }

        public void Logoff()
        {
            worker.Logoff();
        }

        public void Dispose()
        {
            worker.Dispose();
        }

        private Worker Open(string reportFile)
        {
            if (!File.Exists(reportFile))
            {
                throw new RptFileNotExistException();
            }
            worker.ReportFile = reportFile;
            return worker;
        }
    }
}
