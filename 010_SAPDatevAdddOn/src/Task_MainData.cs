/*
 * Runs one export. StartAction builds the header line, creates a file writer and asks the data
 * source to produce its lines, then blocks until the writer reports the files it wrote. Packages
 * arrive through the data source's SendPackage event and are passed to the writer, with a progress
 * event raised after each one. Errors are raised as ErrorOccurred and logged. The calling thread
 * therefore stays in StartAction until the writer's SendFileNames event fires.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace SAP_Datev_AdddOn
{
    internal class Task_MainData
    {
        internal event Action<ErrorType, string> ErrorOccurred;

        internal event Action<ExportType, int, bool, List<ProcessInformation>> SendProgress;

        private LogWriter _Log;
        private Export_DataMain _Data;

        private string _FileName;
        private List<string> _FileNames;

        private ExportType _ExType;

        private Task_WriteFile _FileWriter;

        private TaskResult _TaskReturnValue;

        private EventWaitHandle _Waiter = new EventWaitHandle(false, EventResetMode.AutoReset);

        internal Task_MainData(ref LogWriter Log, Export_DataMain SpecificData, string File)
        {
            try
            {
                _Log = Log;
                _FileName = File;

                _FileNames = new List<string>();

                _Data = SpecificData;
                // ReceivePackage uses _FileWriter, which StartAction creates before calling
                // GetData.
                _Data.SendPackage += ReceivePackage;
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
        }


        internal TaskResult StartAction(ExportType ExType)
        {
            Export_HeaderLine HL;
            string[] FinalHeaderLine;

            _ExType = ExType;
            _TaskReturnValue = new TaskResult();
            _TaskReturnValue.Type = _ExType;

            try
            {
                HL = new Export_HeaderLine(ref _Log);
                FinalHeaderLine = HL.Create(_Data._SConf.Type, _Data._GUI_Values);

                _FileWriter = new Task_WriteFile(ExType, _FileName, FinalHeaderLine, _Data._SConf.Description);
                _FileWriter.SendFileNames += _FileWriter_SendFileName;

                _Data.GetData();

                // Set once GetData returns without throwing; an exception before this leaves
                // Result false. The wait below is released by _FileWriter_SendFileName, which the
                // writer raises after its last line, or at once for an empty final package.
                _TaskReturnValue.Result = true;

                // Wartet auf das Ende, also bis alle Daten gespeichert sind.
                _Waiter.WaitOne();
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }

            return _TaskReturnValue;
        }

        private void _FileWriter_SendFileName(List<string> obj)
        {
            try
            {
                // Runs on the writer's thread once it is done; the files are added before the
                // waiting StartAction is released.
                _TaskReturnValue.ListOfFiles.AddRange(obj);

                _Waiter.Set();
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
        }

        private void ReceivePackage(List<string[]> Lines, int PackageSize, bool EoF, List<ProcessInformation> ProcInfo)
        {
            try
            {
                // EoF tells the writer to finish after this package.
                if (EoF)
                {
                    _FileWriter.WriteLine(Lines, true);
                }
                else
                {
                    _FileWriter.WriteLine(Lines, false);
                }

                if (SendProgress != null)
                {
                    SendProgress(_ExType, PackageSize, EoF, ProcInfo);
                }
            }
            catch (Exception ex)
            {
                ProgramError(ex);
            }
        }

        private void ProgramError(Exception ex)
        {
            if (ErrorOccurred != null)
            {
                Functions Fkt = new Functions();
                // Frame 2 here is the method whose catch called ProgramError; the log call passes
                // 3 because WriteError adds one more frame.
                string FName = Fkt.GetCurrentFunctionName(2);

                ErrorOccurred(ErrorType.ProgramFail, $"{GetType().Name} - {FName}, Msg: {ex.ToString()}");
            }

            if (_Log != null)
            {
                _Log.WriteError(ex, GetType().Name, 3);
            }
        }
    }

    internal class TaskResult
    {
        /// <summary>
        /// Filled by StartAction; ListOfFiles starts empty and is extended with the writer's file
        /// names.
        /// </summary>
        internal ExportType Type;
        internal bool Result;
        internal List<string> ListOfFiles = new List<string>();
    }

    public class ProcessInformation
    {
        public string Id { get; internal set; }
        public string Msg { get; internal set; }
        public string InnerMsg { get; internal set; }

        public InformationLevel Level { get; internal set; }
    }
}
