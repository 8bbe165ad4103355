/*
 * Defines the numeric codes used for DATEV export runs: run types and statuses, attachment kinds,
 * error severity, execution state and card type.
 */
using System;

namespace IXRENOR.EVBETIX.DatevExtension
{
    public enum DatevRunType
    { 
        /// <summary>
        /// Values start at 1, so an enum's default of zero matches no named member.
        /// </summary>
        NewRun = 1, NewRunBasedOnExisting = 2, ExitingRunComplete = 3, ExistingRunDelta = 4
    }

    public enum DatevRunStatus {
      Activ = 1, InPreparation = 2, Obsolete = 3, InRevision = 4, Finished = 5
    }

    public enum DatevAttachmentType
    {
      HeaderFile = 1 , JournalEntriesFile =2, GLAccountsFile = 3, CustomersFile = 4, LogFile = 5
    }

    public enum DatevErrorType
    {
      Error = 1, Warning = 2
    }

    public enum DatevExecutionStatus
    {
      Open = 1, Finished = 2, Error = 3
    }

    public enum DatevCardType {
      Supplier = 1, Customer = 2
    }

}
