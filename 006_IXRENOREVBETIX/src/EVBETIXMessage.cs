/*
 * Sends internal SAP Business One messages to a single user and keeps a per-company XML log of
 * what was sent, with recipient, title, text, object type and object number. Every SendMessage
 * overload funnels into the seven-argument version. That version loads the log, may return early
 * when a matching entry exists, builds the message through the MessagesService, appends log rows,
 * sends the message, and only then writes the log back. MatrixLinkEvent reads a clicked matrix
 * cell and hands its column title and text to every plugin as an "OpenFromMessage" call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SAPbouiCOM;

namespace IXRENOR.EVBETIX
{
    public class EVBETIXMessage : ISBOMessages
    {
        private Application m_EVBETIXApplication;
        private SAPbobsCOM.Company m_EVBETIXCompany;
        /// <summary>
        /// Holds the caller's list object itself, not a copy, so plugins added to that list later
        /// also receive OpenFromMessage calls.
        /// </summary>
        private List<IPlugin> m_Plugins;
        private evbetixMain m_evbetixMain;

        public EVBETIXMessage(evbetixMain oMain, ref Application EVBETIXApplication, ref SAPbobsCOM.Company EVBETIXCompany,ref System.Collections.Generic.List<IPlugin> evbetixPlugins)
        {
            m_evbetixMain = oMain;
            m_EVBETIXApplication = EVBETIXApplication;
            m_EVBETIXCompany = EVBETIXCompany;
            m_Plugins = evbetixPlugins;
        }

        /// <summary>
        /// Wraps the single code in a one-element list. A null code therefore still yields one log
        /// row, stored with an empty object number.
        /// </summary>
        public void SendMessage(string Recipient, string MessageTitle, string Message, string ObjectCode, string ObjectTyp,bool GenerateLink)
        {
            List<string> codes=new List<string>();
            codes.Add(ObjectCode);
                
            SendMessage( Recipient,  MessageTitle,  Message,codes,  ObjectTyp,  GenerateLink);        
        }

        public void SendMessage(string Recipient, string MessageTitle, string Message, List<string> ObjectCode, string ObjectTyp, bool GenerateLink)
        {
            SendMessage(Recipient, MessageTitle, Message, ObjectCode, ObjectTyp, GenerateLink, false);
        }
   
        /// <summary>
        /// With CheckExisting true, nothing is sent or logged if any code is already in the log for
        /// this recipient and object type.
        /// </summary>
        public void SendMessage(string Recipient, string MessageTitle, string Message, List<string> ObjectCode, string ObjectTyp, bool GenerateLink,bool CheckExisting)
        {
            IXRENOR.EVBETIX.Base.MessageLogDataSet msDataSet = new IXRENOR.EVBETIX.Base.MessageLogDataSet();

            // For a company database named TEST, the log lives at
            // AttachMentPath\FrameWorkName\MessageLog\TESTLog.xml.
            string myPath=System.IO.Path.Combine(m_EVBETIXCompany.AttachMentPath, m_evbetixMain.FrameWorkName, "MessageLog");
            string myFile=System.IO.Path.Combine(myPath, m_EVBETIXCompany.CompanyDB+"Log.xml");
            try
            {
                // A missing or unreadable log file is ignored, so the first send starts from an
                // empty dataset.
                msDataSet.ReadXml(myFile);
            }
            catch { }

            if (CheckExisting)
            {
                bool exists = false;
                foreach (string code in ObjectCode)
                {                    
                    // Single quotes are doubled so that a value such as a'b stays one literal
                    // inside the DataTable filter expression.
                    DataRow[] resultRows = msDataSet.Messages.Select(string.Format("User='{0}' AND ObjectCode='{1}' AND ObjectNumber='{2}'", EscapeFilterValue(Recipient), EscapeFilterValue(ObjectTyp), EscapeFilterValue(code)));
                    if (resultRows.Length > 0)
                    {
                        exists = true;
                    }
                   
                }
                // One match among several codes suppresses the whole message. An empty code list
                // never matches, so the message is sent.
                if (exists)
                {
                    return;
                }
            }
   
            
            SAPbobsCOM.Message oMessage=null;
            SAPbobsCOM.MessageDataColumns oMessageDataColumns = null;
            SAPbobsCOM.MessageDataColumn oMessageDataColumn = null;
            SAPbobsCOM.MessageDataLines oMessageDataLines = null;
            SAPbobsCOM.MessageDataLine oMessageDataLine = null;
            SAPbobsCOM.RecipientCollection oRecipientCollection = null;
            SAPbobsCOM.CompanyService oCmpSrv=m_EVBETIXCompany.GetCompanyService();
            SAPbobsCOM.MessagesService oMsgService = (SAPbobsCOM.MessagesService)oCmpSrv.GetBusinessService(SAPbobsCOM.ServiceTypes.MessagesService);
            oMessage = (SAPbobsCOM.Message)oMsgService.GetDataInterface(SAPbobsCOM.MessagesServiceDataInterfaces.msdiMessage);
            
            //set the subject and text
            oMessage.Subject = MessageTitle;
            oMessage.Text = Message;
            
            //get the recipient collection and add a recipient
            oRecipientCollection=oMessage.RecipientCollection;
            // Exactly one recipient is added, which is why Item(0) addresses it below.
            oRecipientCollection.Add();

            //Set the properties of the recipient. 
            oRecipientCollection.Item(0).SendInternal=SAPbobsCOM.BoYesNoEnum.tYES;
            oRecipientCollection.Item(0).UserCode = Recipient;


            // A link is built only when all three conditions hold, and it covers only the first
            // code. ObjectTyp only names the column, while the line's Object value is fixed.
            if (GenerateLink)
            {
                if (ObjectCode.Count > 0)
                {
                    if (ObjectTyp.Length > 0)
                    {
                        oMessageDataColumns = oMessage.MessageDataColumns;
                        oMessageDataColumn = oMessageDataColumns.Add();
                        oMessageDataColumn.ColumnName = ObjectTyp;
                        oMessageDataColumn.Link = SAPbobsCOM.BoYesNoEnum.tYES;

                        oMessageDataLines = oMessageDataColumn.MessageDataLines;
                        oMessageDataLine = oMessageDataLines.Add();
                        oMessageDataLine.Value = ObjectCode[0];
                        oMessageDataLine.Object = "206";
                        oMessageDataLine.ObjectKey = ObjectCode[0];
                        
                    }
                    
                }
    
            }
            // Every message is logged with its object type and each of its codes, so a
            // CheckExisting lookup can match it later.
            foreach (string code in ObjectCode)
            {
                IXRENOR.EVBETIX.Base.MessageLogDataSet.MessagesRow msRow = msDataSet.Messages.NewMessagesRow();
                // Local time is recorded, not UTC.
                msRow.TimeStamp = System.DateTime.Now;
                msRow.User = Recipient;
                msRow.Title = MessageTitle;
                msRow.Message = Message;
                // Null type or code is stored as an empty string, so later filter comparisons see
                // "" instead of a null column.
                msRow.ObjectCode = ObjectTyp ?? "";
                msRow.ObjectNumber = code ?? "";
                
                msDataSet.Messages.AddMessagesRow(msRow);

            }

            // The log is written only after SendMessage succeeds; if sending throws, the new rows
            // stay in memory and are lost. If the directory or file write fails after a successful
            // send, the message goes out but is not logged.
            try
            {
                oMsgService.SendMessage(oMessage);
                if (!(System.IO.Directory.Exists(myPath)))
                {
                    System.IO.Directory.CreateDirectory(myPath);
                }
                msDataSet.WriteXml(myFile);
                
            }
            catch
            {
                // Shows the company's last error description in a UI message box; the exception
                // itself is not rethrown.
                m_EVBETIXApplication.MessageBox(m_EVBETIXCompany.GetLastErrorDescription(), 1, "", "", "");
            }
        }

        private static string EscapeFilterValue(string value)
        {
            // A null value becomes an empty string, so it matches rows whose field was stored as
            // "".
            return value == null ? "" : value.Replace("'", "''");
        }

        public void SendMessage(string Recipient, string MessageTitle, string Message)
        {
            // Passes an empty code and type, so one log row with empty object fields is written
            // and no link is built.
            SendMessage(Recipient,  MessageTitle,  Message,"", "", false);
        }

        internal void MatrixLinkEvent(string FormUID, ref ItemEvent pVal)
        {
            // Expects the form to have matrix item "6". The clicked column's title is used as the
            // object type and the cell's displayed text as the code.
            SAPbouiCOM.Form objForm=m_EVBETIXApplication.Forms.Item(FormUID);            
            Matrix oMatrix = (SAPbouiCOM.Matrix)objForm.Items.Item("6").Specific;
            EditText objEdit=(SAPbouiCOM.EditText)oMatrix.Columns.Item(pVal.ColUID).Cells.Item(pVal.Row).Specific;
            
            string obTyp=oMatrix.Columns.Item(pVal.ColUID).Title;
            string obCode=objEdit.String;
 
            // Each plugin receives the same call in list order, and their return values are not
            // inspected.
            foreach (IPlugin myPlugin in m_Plugins)
            {
                myPlugin.PublicFunction("OpenFromMessage", new object[] { obTyp, obCode });
            }       

            
        }
    }
}
