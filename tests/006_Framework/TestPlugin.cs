// A small plug-in for the framework's tests and tries: a data definition, user rights, a drag-and-drop form and a form with a memo matrix; it reports on the status bar what the framework hands it.
using System.Collections.Generic;
using SAPbouiCOM;
using IXRENOR.EVBETIX.DragDrop;

namespace IXRENOR.EVBETIX.Tests
{
    /// <summary>
    /// Its constructor sets Current, through which the tests reach whatever the framework has
    /// handed it.
    /// </summary>
    public class TestPlugin : PluginBase
    {
        /// <summary>
        /// Overwritten by each new instance, so after a company restart it points to the plug-in
        /// that was created last.
        /// </summary>
        public static TestPlugin Current;
        /// <summary>
        /// Raised by one on every Initialize, which the language test counts.
        /// </summary>
        public int Initialized;
        /// <summary>
        /// Filled only in before-action menu events, and only by the menu handler.
        /// </summary>
        public readonly List<string> MenusSeen = new List<string>();
        public DragDopEVBETIXInfo LastDrop;
        public string Opened;

        /// <summary>
        /// Version 1 equals the DatadefinitionVersion set in the constructor; tests rely on the
        /// exact N valid-value text when they change this string.
        /// </summary>
        public const string Definition = @"<EvbetixObjectDefinition>
  <Version>1</Version>
  <EvbetixSystemTablesMD><TableName>OCRD</TableName>
    <EvbetixUserFieldsMD><Description>Test flag</Description><Name>TstFlag</Name><Type>db_Alpha</Type><SubType>st_None</SubType><Size>1</Size><EditSize>1</EditSize><Mandatory>tNO</Mandatory><DefaultValue>N</DefaultValue>
      <ValidValues><Value>Y</Value><Description>Yes</Description></ValidValues><ValidValues><Value>N</Value><Description>No</Description></ValidValues></EvbetixUserFieldsMD>
  </EvbetixSystemTablesMD>
  <EvbetixUserTablesMD><TableDescription>Test partners</TableDescription><TableName>TSTPART</TableName><TableType>bott_NoObject</TableType></EvbetixUserTablesMD>
  <EvbetixUserTablesMD><TableDescription>Test head</TableDescription><TableName>TSTHEAD</TableName><TableType>bott_Document</TableType>
    <EvbetixUserFieldsMD><Description>Customer</Description><Name>CardCode</Name><Type>db_Alpha</Type><SubType>st_None</SubType><Size>15</Size><EditSize>15</EditSize><Mandatory>tNO</Mandatory><DefaultValue></DefaultValue><LinkedTable>TSTPART</LinkedTable></EvbetixUserFieldsMD>
    <EvbetixUserFieldsMD><Description>Amount</Description><Name>Amount</Name><Type>db_Float</Type><SubType>st_Sum</SubType><Size>0</Size><EditSize>0</EditSize><Mandatory>tNO</Mandatory><DefaultValue></DefaultValue></EvbetixUserFieldsMD>
  </EvbetixUserTablesMD>
  <EvbetixUserTablesMD><TableDescription>Test lines</TableDescription><TableName>TSTLINE</TableName><TableType>bott_DocumentLines</TableType>
    <EvbetixUserFieldsMD><Description>Note</Description><Name>Note</Name><Type>db_Memo</Type><SubType>st_None</SubType><Size>0</Size><EditSize>0</EditSize><Mandatory>tNO</Mandatory><DefaultValue></DefaultValue></EvbetixUserFieldsMD>
  </EvbetixUserTablesMD>
  <EvbetixUserObjectsMD><CanCancel>tYES</CanCancel><CanClose>tYES</CanClose><CanCreateDefaultForm>tNO</CanCreateDefaultForm><CanDelete>tYES</CanDelete><CanFind>tYES</CanFind><CanLog>tNO</CanLog><CanYearTransfer>tNO</CanYearTransfer>
    <ChildTables><TableName>TSTLINE</TableName></ChildTables>
    <Code>TSTDOC</Code><ExtensionName></ExtensionName>
    <FindColumns><ColumnAlias>DocEntry</ColumnAlias><ColumnDescription>Entry</ColumnDescription></FindColumns>
    <FindColumns><ColumnAlias>U_CardCode</ColumnAlias><ColumnDescription>Customer</ColumnDescription></FindColumns>
    <LogTableName></LogTableName><ManageSeries>tNO</ManageSeries><Name>Test document</Name><ObjectType>boud_Document</ObjectType><OverwriteDllfile>tNO</OverwriteDllfile><TableName>TSTHEAD</TableName>
  </EvbetixUserObjectsMD>
</EvbetixObjectDefinition>";

        public const string FormXml = @"<Application><forms><action type=""add""><form uid=""TSTF"" FormType=""TSTFORM"" title=""Test form"" left=""100"" top=""50"" width=""400"" height=""300"">
  <datasources><dbdatasources><action type=""add""><datasource tablename=""@TSTLINE""/></action></dbdatasources>
    <DataTables><DataTable Uid=""dt""><Columns><Column Uid=""Text"" Type=""3""/></Columns></DataTable></DataTables></datasources>
  <items><action type=""add"">
    <item uid=""mtx"" type=""127"" left=""10"" top=""10"" width=""200"" height=""100"" description=""Lines""><specific><columns><action type=""add"">
      <column uid=""note"" type=""16"" title=""Note"" editable=""1""><databind databound=""1"" table=""@TSTLINE"" alias=""U_Note""/></column>
    </action></columns></specific></item>
    <item uid=""grd"" type=""128"" left=""220"" top=""10"" width=""150"" height=""100"" description=""Overview""><specific DataTable=""dt""/></item>
  </action></items></form></action></forms></Application>";

        public TestPlugin()
        {
            // "TST" is the ID under which the data definition version is stored and checked.
            PluginID = "TST";
            PluginCode = "TST";
            DatadefinitionVersion = 1;
            Current = this;
        }

        public override void Initialize()
        {
            // Called at start and again when the language changes.
            Initialized++;
            // Adds TSTF and TSTM under the framework's menu at positions 1 and 2; their events
            // return to evbetixApp_MenuEvent.
            evbetixRef.evbetixUI.CreateMenuItem(evbetixRef.FrameWorkName, BoMenuType.mt_STRING, "TSTF", "Test form", 1);
            evbetixRef.evbetixUI.CreateMenuItem(evbetixRef.FrameWorkName, BoMenuType.mt_STRING, "TSTM", "Test messages", 2);
        }

        public override string GetDatadefinition() { return Definition; }

        /// <summary>
        /// The part before "|" becomes the parent node of each right in the permission tree.
        /// </summary>
        public override List<string> GetUserRights() { return new List<string> { "Test|Orders", "Test|Reports" }; }

        public override List<EventFilters> GetEventFilters()
        {
            // A double-click on the form's memo cells opens the framework's text editor.
            return new List<EventFilters> { new EventFilters { EventType = BoEventTypes.et_DOUBLE_CLICK, FormTypes = new List<string> { "TSTFORM" } } };
        }

        /// <summary>
        /// Drag-and-drop is only reported for forms of type TSTFORM, the FormType in FormXml.
        /// </summary>
        public override List<string> GetDragDropForms() { return new List<string> { "TSTFORM" }; }

        public override bool evbetixApp_MenuEvent(ref MenuEvent pVal)
        {
            // Only before-action events are recorded; forms and messages are made only in the
            // after-action pass.
            if (pVal.BeforeAction)
                MenusSeen.Add(pVal.MenuUID);
            else if (pVal.MenuUID == "TSTF")
            {
                // CreateForm returns the form's unique ID, which is used to fetch it; row 1 of the
                // two added rows is the one the editor test uses.
                Form oForm = evbetixRef.EVBETIX_Application.Forms.Item(evbetixRef.evbetixUI.CreateForm(FormXml, "TSTF"));
                ((Matrix)oForm.Items.Item("mtx").Specific).AddRow(2);
            }
            else if (pVal.MenuUID == "TSTM")
            {
                // One message with a link to document 7, one without.
                string sUser = evbetixRef.EVBETIX_Company.UserName;
                // The link carries key "7" and object TSTDOC, which later come back through
                // PublicFunction.
                evbetixRef.evbetixMessages.SendMessage(sUser, "Test document", "Please check document 7.", "7", "TSTDOC", true);
                evbetixRef.evbetixMessages.SendMessage(sUser, "Test note", "Nothing to open.");
            }
            return true;
        }

        public override void DragDropEvent(DragDopEVBETIXInfo oDragDropInfo)
        {
            // Stored so the tests can check the item under the mouse at press and at release.
            LastDrop = oDragDropInfo;
            evbetixRef.EVBETIX_Application.StatusBar.SetText("TST drag drop: " + oDragDropInfo.DownItemUID + " -> " + oDragDropInfo.UpItemUID, BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Success);
        }

        public override object PublicFunction(string FunctionCode, object[] Params)
        {
            // Only "OpenFromMessage" is handled, and null is returned for every code; Params[0]
            // and Params[1] are object code and key, giving "TSTDOC 7".
            if (FunctionCode == "OpenFromMessage")
            {
                Opened = Params[0] + " " + Params[1];
                evbetixRef.EVBETIX_Application.StatusBar.SetText("TST open from message: " + Opened, BoMessageTime.bmt_Short, BoStatusBarMessageType.smt_Success);
            }
            return null;
        }
    }
}
