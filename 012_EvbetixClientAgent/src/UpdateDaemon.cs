/*
 * Turns each agent request into an update operation and tracks the ones that run in the
 * background. CreateUpdateOperation maps the request name to an operation class and passes the
 * four request arguments as a list. ProcessRequest runs synchronous operations inline and returns
 * their result. An asynchronous operation is checked for a running duplicate by name, then
 * prepared, given a new ID and started, and the reply is sent before its work ends. When it
 * finishes, its event moves it from the running list to the finished list, where a later
 * CheckResult request finds it by ID.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.ServiceProcess;

namespace Evbetix.ClientAgent
{
    public class UpdateDaemon
    {
        private static ILog logger = LogManager.Instance.GetLogger();  
        /// <summary>
        /// IDs start at 1 and grow by one for each started background operation. The counter is
        /// only incremented under m_lock.
        /// </summary>
        private int m_lastOperationID;
        private static object m_lock = new object();
        private static ArrayList m_runningOperations = ArrayList.Synchronized(new ArrayList());
        /// <summary>
        /// Finished operations are never removed in this code, so their results stay available to
        /// CheckResult.
        /// </summary>
        private static ArrayList m_finishedOperations = ArrayList.Synchronized(new ArrayList());
        private ClientComponentCenter m_componentCenter;

        /// <summary>
        /// Looks up an earlier background operation by ID while holding the daemon's lock. A
        /// running match gives Result 110. A finished match copies that operation's Result and
        /// Description. No match gives Result 210. Example: after operation 3 starts, CheckResult
        /// with argument "3" returns 110 until operation 3 raises its finish event, and afterwards
        /// returns that operation's own result.
        /// </summary>
        public class CheckResultOperation : SynchronousUpdateOperation
        {
            private long m_operationID;

            public CheckResultOperation(List<string> parameters)
            {
                try
                {
                    // Argument1 carries the ID as base-10 text. Bad text is logged and rethrown,
                    // and nothing in this class catches it.
                    m_operationID = Convert.ToInt64(parameters[0], 10);
                }
                catch
                {
                    LogManager.Instance.GetLogger().Error("CheckResultOperation: Exception in converting parameters.");
                    throw;
                }
            }

            protected override void Do()
            {
                // The lock stops an operation from moving between the lists in the middle of the
                // search, so it cannot be missed in both.
                lock (UpdateDaemon.m_lock)
                {
                    UpdateOperation finalOperation = null;
                    foreach (UpdateOperation operation in m_runningOperations)
                    {
                        if (operation.OperationID == m_operationID)
                        {
                            finalOperation = operation;
                            break;
                        }
                    }

                    if (finalOperation != null)
                    {
                        OperationID = finalOperation.OperationID;
                        Result = 110;
                        Description = "The operation is in progress";
                        return;
                    }

                    finalOperation = null;
                    foreach (UpdateOperation operation in m_finishedOperations)
                    {
                        if (operation.OperationID == m_operationID)
                        {
                            finalOperation = operation;
                            break;
                        }
                    }

                    if (finalOperation != null)
                    {
                        OperationID = finalOperation.OperationID;
                        Result = finalOperation.Result;
                        Description = finalOperation.Description;
                        return;
                    }

                    Result = 210;
                    Description = "The specified operation does not exist";
                }
            }
        }

        public UpdateDaemon(IServiceController serviceController)
        {
            m_componentCenter = new ClientComponentCenter();
            ClientComponentFactory factory = new ClientComponentFactory(serviceController);
            // The components are built once here and shared by every operation this daemon
            // creates.
            m_componentCenter.Components = factory.CreateClientComponents();
        }

        public void StopRunningOperations()
        {
            lock (m_lock)
            {
                // Only asynchronous operations are ever added to this list, so the cast holds. A
                // thread that is aborted never reaches the finish event, so its operation stays in
                // the running list.
                foreach (AsynchronousUpdateOperation operation in m_runningOperations)
                {
                    operation.Stop();
                }
            }
        }

        public void WaitForCompletionOfOtherRunningOperations()
        {
            // Returns once one or no operation is still running, checking every two seconds.
            while(m_runningOperations.Count > 1)
            {
                Thread.Sleep(2000);
            }
        }

        public UpdateOperation CreateUpdateOperation(AgentRequest request)
        {
            UpdateOperation operation = null;

            List<string> parameters = GetParametersFromAgentRequest(request);

            // Names are matched exactly, case included. An unknown name leaves operation null,
            // which ProcessRequest answers with Result 200. Constructors that parse arguments can
            // throw from here.
            switch (request.RequestName)
            {
                case "UpgradeB1Client":
                    operation = new UpgradeB1ClientOperation(m_componentCenter.Components, parameters);
                    break;
                case "InstallAddon":
                    operation = new InstallAddonOperation(m_componentCenter.Components, parameters);
                    break;
                case "UninstallAddon":
                    operation = new UninstallAddonOperation(m_componentCenter.Components, parameters);
                    break;
                case "CheckResult":
                    operation = new CheckResultOperation(parameters);
                    break;
                case "GetAgentVersion":
                    operation = new GetAgentVersionOperation();
                    break;
                case "WriteAddOnsRegistrationFile":
                    operation = new WriteAddOnsRegistrationFileOperation(m_componentCenter.Components, parameters);
                    break;
                case "WriteAddOnsInstallFile":
                    operation = new WriteAddOnsInstallFileOperation(m_componentCenter.Components, parameters);
                    break;
                case "WriteB1ClientConfigFile":
                    operation = new WriteB1ConfigFileOperation(parameters);
                    break;
                case "DeployAddonUninstallerFile":
                    operation = new DeployAddonUninstallerOperation(m_componentCenter.Components, parameters);
                    break;
                case "InstallLWAddon":
                    operation = new InstallLWAddonOperation(parameters);
                    break;
                case "UnInstallLWAddon":
                    operation = new UnInstallLWAddonOperation(parameters);
                    break;
                case "RegisterLWAddonComponents":
                    operation = new RegisterLWAddonComponentsOperation(parameters);
                    break;
                case "UnRegisterLWAddonComponents":
                    operation = new UnRegisterLWAddonComponentsOperation(parameters);
                    break;
                default:
                    break;
            }

            if (operation != null)
            {
                // OperationName is the key ProcessRequest uses to find an identical background
                // operation that is already running.
                operation.OperationName = request.RequestName;
            }
            return operation;
        }

        public AgentResponse ProcessRequest(AgentRequest request)
        {
            logger.Debug("UpdateDaemon::ProcessRequest()");

            AgentResponse response = new AgentResponse();
            response.Result = 200;
            response.Description = "invalid operation";
            
            UpdateOperation operation = CreateUpdateOperation(request);

            if (operation == null)
            {
                return response;
            }

            if (operation.IsSynchronousCall())
            {
                logger.Debug("This is synchronous call.");
                // Synchronous operations run on the caller's thread and are never added to either
                // list, so CheckResult cannot find them.
                operation.Execute();
                response = GetResponseFromUpdateOperation(operation);
            }
            else
            {
                logger.Debug("This is asynchronous call.");
                lock (m_lock)
                {
                    UpdateOperation finalOperation = null;
                    foreach (UpdateOperation op in m_runningOperations)
                    {
                        // Matching is by name only. A second InstallAddon request with different
                        // arguments therefore gets the running operation's ID and Result 110
                        // instead of starting.
                        if (op.OperationName == operation.OperationName)
                        {
                            finalOperation = op;
                            break;
                        }
                    }

                    if (finalOperation != null)
                    {
                        operation.OperationID = finalOperation.OperationID;
                        operation.Result = 110;
                        operation.Description = "The operation is in progress";

                        logger.Info(
                        string.Format("ProcessRequest(): Identical operation (OperationID = {0}) is already running. Result = InProgress.",
                        operation.OperationID));

                        response = GetResponseFromUpdateOperation(operation);
                    }
                    else if (!((AsynchronousUpdateOperation)operation).Prepare())
                    {
                        // Prepare runs on the request thread while the lock is held. A refused
                        // operation gets no ID, and its reply carries whatever Prepare left in
                        // Result and Description.
                        response = GetResponseFromUpdateOperation(operation);
                    }
                    else
                    {
                        // IDs are assigned only to operations that start. The reply is built
                        // before Execute, so it always says 100 and "started", whatever the thread
                        // does next.
                        operation.OperationID = ++m_lastOperationID;
                        operation.Result = 100;
                        operation.Description = "The operation is started";

                        logger.Info(
                        string.Format("ProcessRequest(): Operation (OperationID = {0}) started. Result = Started.",
                        operation.OperationID));

                        response = GetResponseFromUpdateOperation(operation);

                        ((AsynchronousUpdateOperation)operation).UpdateOperationFinishEvent += new AsynchronousUpdateOperation.UpdateOperationFinishHandler(OnAsynchronousUpdateOperationFinish);
                        // The finish handler is attached just above, and the operation is listed
                        // before its thread starts. A handler that fires early waits on m_lock
                        // until this block ends, then moves the operation to the finished list.
                        m_runningOperations.Add(operation);
                        operation.Execute();
                    }
                } // end of lock (m_lock)
            }

            return response;
        }

        private List<string> GetParametersFromAgentRequest(AgentRequest request)
        {
            // Always four entries, Argument1 to Argument4 in order, and each operation reads them
            // by position.
            return new List<string>(){request.Argument1, request.Argument2, request.Argument3, request.Argument4};
        }

        private AgentResponse GetResponseFromUpdateOperation(UpdateOperation operaton)
        {
            // RequestID carries OperationID, which a client can later pass to CheckResult.
            return new AgentResponse(){ Result = operaton.Result, Description = operaton.Description , RequestID = operaton.OperationID};
        }

        private void OnAsynchronousUpdateOperationFinish(object sender, AsynchronousUpdateOperation.UpdateOperationFinishEventArgs args)
        {
            lock(m_lock)
            {
                // Runs on the finished operation's worker thread. The lock makes the move look
                // atomic to CheckResult and to the duplicate search.
                m_runningOperations.Remove(sender);
                m_finishedOperations.Add(sender);
            }

            logger.Debug(
                    string.Format("OnAsynchronousUpdateOperationFinish(): Operation {0} moved to finished list",
                    sender.ToString()));
        }

        /// <summary>
        /// Returns the static lock that guards both operation lists.
        /// </summary>
        public static object SynchronizedRoot
        {
            get { return m_lock; }
        }
    }
}
