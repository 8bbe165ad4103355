/*
 * Describes a set of SAP Business One DI API metadata, namely system tables carrying user fields,
 * user tables with their fields and user-defined objects, as one object graph that XmlSerializer
 * can write and read. The root object holds a version, a creation date, an optional schema string
 * and three lists. Each nested class is one kind of list entry. Serialize writes a graph to a file
 * path, while Deserialize reads one back from an XML string rather than a path, so callers must
 * load the file text themselves. Several string getters shorten the stored text on the way out,
 * and XmlSerializer reads through those getters, so saved XML holds the shortened values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using SAPbobsCOM;

namespace IXRENOR.EVBETIX
{
    /// <summary>
    /// Root of the graph; XmlSerializer builds it through the public parameterless constructor and
    /// then assigns each public property it finds in the XML.
    /// </summary>
    [System.Serializable()]
    public class EvbetixObjectDefinition
    {
        #region Data Declarations
        /// <summary>
        /// Set to 1 by the constructor and otherwise only stored and reloaded; no shown code
        /// compares it.
        /// </summary>
        private int m_iVersion;
        /// <summary>
        /// Taken from the local clock at construction, then replaced by the stored value when an
        /// instance is deserialized, because the constructor runs before the properties are set.
        /// </summary>
        private DateTime m_dtDate;
        /// <summary>
        /// Left null by the constructor, and XmlSerializer writes no element for a null string, so
        /// a default instance has no Schema element.
        /// </summary>
        private string m_strSchema;
        /// <summary>
        /// The three lists are created empty by the constructor, so a new definition can be filled
        /// with Add without null checks.
        /// </summary>
        private List<EvbetixSystemTablesMDClass> m_colEvbetixSystemTablesMD;
        private List<EvbetixUserTablesMDClass> m_colEvbetixUserTablesMD;
        private List<EvbetixUserObjectsMDClass> m_colEvbetixUserObjectsMD;
        #endregion

        #region Public Properties

        public int Version
        {
            get { return m_iVersion; }
            set { m_iVersion = value; }
        }
        public System.DateTime Date
        {
            get { return m_dtDate; }
            set { m_dtDate = value; }
        }
        public string Schema
        {
            get { return m_strSchema; }
            set { m_strSchema = value; }
        }
        /// <summary>
        /// With XmlElement on a list, each entry is written as its own sibling element named after
        /// the property, directly under the root, with no wrapping collection element.
        /// </summary>
        [XmlElement(IsNullable = true)]
        public List<EvbetixSystemTablesMDClass> EvbetixSystemTablesMD
        {
            get { return m_colEvbetixSystemTablesMD; }
            set { m_colEvbetixSystemTablesMD = value; }
        }
        [XmlElement(IsNullable = true)]
        public List<EvbetixUserTablesMDClass> EvbetixUserTablesMD
        {
            get { return m_colEvbetixUserTablesMD; }
            set { m_colEvbetixUserTablesMD = value; }
        }
        [XmlElement(IsNullable = true)]
        public List<EvbetixUserObjectsMDClass> EvbetixUserObjectsMD
        {
            get { return m_colEvbetixUserObjectsMD; }
            set { m_colEvbetixUserObjectsMD = value; }
        }
        #endregion

        /// <summary>
        /// Sets defaults for new and deserialized instances alike; list contents read from XML are
        /// added to these empty lists.
        /// </summary>
        public EvbetixObjectDefinition()
        {
            m_iVersion = 1;
            m_dtDate = DateTime.Now;
            m_strSchema = null;
            m_colEvbetixUserObjectsMD = new List<EvbetixUserObjectsMDClass>();
            m_colEvbetixUserTablesMD = new List<EvbetixUserTablesMDClass>();
            m_colEvbetixSystemTablesMD = new List<EvbetixSystemTablesMDClass>();
        }

        /// <summary>
        /// Writes the XML form of Item to the file at Path, building a new XmlSerializer for the
        /// root type on each call.
        /// </summary>
        public static void Serialize(string Path, EvbetixObjectDefinition Item)
        {
            //Serialize the data object to a file

            XmlSerializer serializer = new XmlSerializer(typeof(EvbetixObjectDefinition));
            // FileMode.Create replaces any existing file at Path, so an older definition there is
            // overwritten, not merged.
            FileStream fs = new FileStream(Path, FileMode.Create);
            serializer.Serialize(fs, Item);
            fs.Close();
        }

        /// <summary>
        /// Takes the XML text itself, not a file name; a null string makes the StringReader
        /// constructor throw ArgumentNullException, and malformed XML makes Deserialize throw
        /// InvalidOperationException.
        /// </summary>
        public static EvbetixObjectDefinition Deserialize(string sDefinition)
        {
            // Deserialize from an XML string

            XmlSerializer serializer = new XmlSerializer(typeof(EvbetixObjectDefinition));

            StringReader MemStream;
            EvbetixObjectDefinition Item;
            MemStream = new StringReader(sDefinition);
            // The cast matches the serializer's declared type, so a successfully read document
            // always yields an EvbetixObjectDefinition or null.
            Item = (EvbetixObjectDefinition)serializer.Deserialize(MemStream);

            return Item;
        }

        #region User Object Metadata Classes

        /// <summary>
        /// One child table entry of a user-defined object, holding its table name, a log table name
        /// and an object name, all stored as given.
        /// </summary>
        [System.Serializable()]
        public class EvbetixUserObjectMD_ChildTables
        {
            #region Data Declarations
            string m_strLogTableName;
            string m_strTableName;
            #endregion
            #region Public Properties
            public string LogTableName
            {
                get { return m_strLogTableName; }
                set { m_strLogTableName = value; }
            }
            public string TableName
            {
                get { return m_strTableName; }
                set { m_strTableName = value; }
            }
            public string ObjectName { get; set; }
            #endregion
        }

        /// <summary>
        /// One column entry listed under a user-defined object's FindColumns, as alias plus
        /// description.
        /// </summary>
        [System.Serializable()]
        public class EvbetixUserObjectMD_FindColumns
        {
            #region Data Declarations
            string m_strColumnAlias;
            string m_strColumnDescription;
            #endregion
            #region Public Properties
            public string ColumnAlias
            {
                get { return m_strColumnAlias; }
                set { m_strColumnAlias = value; }
            }
            public string ColumnDescription
            {
                get { return m_strColumnDescription; }
                set { m_strColumnDescription = value; }
            }
            #endregion
        }

        /// <summary>
        /// One FormColumns entry of a user-defined object; SonNumber and Editable are kept as plain
        /// values, with Editable defaulting to the enum's zero value.
        /// </summary>
        [System.Serializable()]
        public class EvbetixUserObjectMD_FormColumns
        {
            #region Data Declarations
            string m_strFormColumnAlias;
            string m_strFormColumnDescription;
            int m_iSonNumber;
            #endregion
            #region Public Properties
            public string FormColumnAlias
            {
                get { return m_strFormColumnAlias; }
                set { m_strFormColumnAlias = value; }
            }
            public string FormColumnDescription
            {
                get { return m_strFormColumnDescription; }
                set { m_strFormColumnDescription = value; }
            }
            public int SonNumber
            {
                get { return m_iSonNumber; }
                set { m_iSonNumber = value; }
            }
            public SAPbobsCOM.BoYesNoEnum Editable { get; set; }
            #endregion
        }

        /// <summary>
        /// One EnhancedFormColumns entry; every member is an auto-property, so unset numbers stay 0
        /// and unset flags hold the enum's zero value.
        /// </summary>
        [System.Serializable()]
        public class EvbetixUserObjectMD_EnhancedFormColumns
        {
            #region Public Properties
            public int ChildNumber { get; set; }
            public string Code { get; set; }
            public string ColumnAlias { get; set; }
            public string ColumnDescription { get; set; }
            public SAPbobsCOM.BoYesNoEnum ColumnIsUsed { get; set; }
            public int ColumnNumber { get; set; }
            public SAPbobsCOM.BoYesNoEnum Editable { get; set; }
            #endregion
        }

        /// <summary>
        /// Settings of one user-defined object; flags that are never assigned keep their enum's
        /// zero value, and Code and Name are shortened on read.
        /// </summary>
        [System.Serializable()]
        public class EvbetixUserObjectsMDClass
        {
            #region Data Declarations
            SAPbobsCOM.BoYesNoEnum m_eCanCancel;
            SAPbobsCOM.BoYesNoEnum m_eCanClose;
            SAPbobsCOM.BoYesNoEnum m_eCanCreateDefaultForm;
            SAPbobsCOM.BoYesNoEnum m_eCanDelete;
            SAPbobsCOM.BoYesNoEnum m_eCanFind;
            SAPbobsCOM.BoYesNoEnum m_eCanLog;
            SAPbobsCOM.BoYesNoEnum m_eCanYearTransfer;
            List<EvbetixUserObjectMD_ChildTables> m_colChildTables;
            string m_strCode;
            string m_strExtensionName;
            List<EvbetixUserObjectMD_FindColumns> m_colFindColumns;
            List<EvbetixUserObjectMD_FormColumns> m_colFormColumns;
            string m_strLogTableName;
            SAPbobsCOM.BoYesNoEnum m_eManageSeries;
            string m_strName;
            SAPbobsCOM.BoUDOObjType m_eObjectType;
            SAPbobsCOM.BoYesNoEnum m_eOverwriteDllfile;
            string m_strTableName;
            #endregion
            #region Public Properties

            public string ExtensionName
            {
                get { return m_strExtensionName; }
                set { m_strExtensionName = value; }
            }
            /// <summary>
            /// Returns at most the first 20 characters of the stored code; for a 25-character code
            /// the getter returns characters 1 to 20, while the field keeps all 25, and null passes
            /// through as null.
            /// </summary>
            public string Code
            {
                get
                {
                    if ((m_strCode != null))
                    {
                        if (m_strCode.Length > 20)
                            return m_strCode.Substring(0, 20);
                        else
                            return m_strCode;
                    }
                    return m_strCode;
                }
                set { m_strCode = value; }
            }

            /// <summary>
            /// Created empty by the constructor; XmlSerializer adds the child table entries it
            /// reads to this list.
            /// </summary>
            [XmlElement(IsNullable = true)]
            public List<EvbetixUserObjectMD_ChildTables> ChildTables
            {
                get { return m_colChildTables; }
                set { m_colChildTables = value; }
            }
            public SAPbobsCOM.BoYesNoEnum CanYearTransfer
            {
                get { return m_eCanYearTransfer; }
                set { m_eCanYearTransfer = value; }
            }
            public SAPbobsCOM.BoYesNoEnum CanLog
            {
                get { return m_eCanLog; }
                set { m_eCanLog = value; }
            }
            public SAPbobsCOM.BoYesNoEnum CanFind
            {
                get { return m_eCanFind; }
                set { m_eCanFind = value; }
            }
            public SAPbobsCOM.BoYesNoEnum CanDelete
            {
                get { return m_eCanDelete; }
                set { m_eCanDelete = value; }
            }
            public SAPbobsCOM.BoYesNoEnum CanCreateDefaultForm
            {
                get { return m_eCanCreateDefaultForm; }
                set { m_eCanCreateDefaultForm = value; }
            }
            public SAPbobsCOM.BoYesNoEnum CanClose
            {
                get { return m_eCanClose; }
                set { m_eCanClose = value; }
            }
            public SAPbobsCOM.BoYesNoEnum CanCancel
            {
                get { return m_eCanCancel; }
                set { m_eCanCancel = value; }
            }
            [XmlElement(IsNullable = true)]
            public List<EvbetixUserObjectMD_FindColumns> FindColumns
            {
                get { return m_colFindColumns; }
                set { m_colFindColumns = value; }
            }
            [XmlElement(IsNullable = true)]
            public List<EvbetixUserObjectMD_FormColumns> FormColumns
            {
                get { return m_colFormColumns; }
                set { m_colFormColumns = value; }
            }
            public string LogTableName
            {
                get { return m_strLogTableName; }
                set { m_strLogTableName = value; }
            }
            public SAPbobsCOM.BoYesNoEnum ManageSeries
            {
                get { return m_eManageSeries; }
                set { m_eManageSeries = value; }
            }
            /// <summary>
            /// Returns at most the first 100 characters of the stored name; for a 120-character
            /// name only the first 100 come back, and null stays null.
            /// </summary>
            public string Name
            {
                get
                {
                    if ((m_strName != null))
                    {
                        if (m_strName.Length > 100)
                            return m_strName.Substring(0, 100);
                        else
                            return m_strName;
                    }
                    return m_strName;
                }
                set { m_strName = value; }
            }
            public SAPbobsCOM.BoUDOObjType ObjectType
            {
                get { return m_eObjectType; }
                set { m_eObjectType = value; }
            }
            public SAPbobsCOM.BoYesNoEnum OverwriteDllfile
            {
                get { return m_eOverwriteDllfile; }
                set { m_eOverwriteDllfile = value; }
            }
            public string TableName
            {
                get { return m_strTableName; }
                set { m_strTableName = value; }
            }
            /// <summary>
            /// These auto-properties have no backing fields of their own; enum flags default to
            /// their zero value, and FatherMenuID and Position default to 0.
            /// </summary>
            public SAPbobsCOM.BoYesNoEnum CanArchive { get; set; }
            public SAPbobsCOM.BoYesNoEnum EnableEnhancedForm { get; set; }
            [XmlElement(IsNullable = true)]
            public List<EvbetixUserObjectMD_EnhancedFormColumns> EnhancedFormColumns { get; set; }
            public int FatherMenuID { get; set; }
            public string FormSRF { get; set; }
            public string MenuCaption { get; set; }
            public SAPbobsCOM.BoYesNoEnum MenuItem { get; set; }
            public string MenuUID { get; set; }
            public int Position { get; set; }
            public SAPbobsCOM.BoYesNoEnum RebuildEnhancedForm { get; set; }
            public SAPbobsCOM.BoYesNoEnum UseUniqueFormType { get; set; }
            #endregion
            #region Methods
            /// <summary>
            /// Creates the four lists so new objects and deserialized ones both start with empty,
            /// non-null collections.
            /// </summary>
            public EvbetixUserObjectsMDClass()
            {
                m_colChildTables = new List<EvbetixUserObjectMD_ChildTables>();
                m_colFindColumns = new List<EvbetixUserObjectMD_FindColumns>();
                m_colFormColumns = new List<EvbetixUserObjectMD_FormColumns>();
                EnhancedFormColumns = new List<EvbetixUserObjectMD_EnhancedFormColumns>();
            }
            /// <summary>
            /// Mixes the shortened Code property with the raw name field, so the displayed name is
            /// not cut at 100 characters the way the Name getter cuts it.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0} - {1}", this.Code, m_strName);
            }
            #endregion
        }
        #endregion

        #region Repository Metadata Classes

        /// <summary>
        /// A system table identified only by name, with the user fields to be added to it; its
        /// table name is not shortened, unlike a user table's.
        /// </summary>
        [System.Serializable()]
        public class EvbetixSystemTablesMDClass
        {
            #region Data Declarations

            string m_strTableName;
            List<EvbetixUserFieldsMDClass> m_colEvbetixUserFieldsMD;

            #endregion

            #region Public Properties

            public string TableName
            {
                get { return m_strTableName; }
                set { m_strTableName = value; }
            }
            [XmlElement(IsNullable = true)]
            public List<EvbetixUserFieldsMDClass> EvbetixUserFieldsMD
            {
                get { return m_colEvbetixUserFieldsMD; }
                set { m_colEvbetixUserFieldsMD = value; }
            }
            #endregion

            #region Methods

            public EvbetixSystemTablesMDClass()
            {
                m_colEvbetixUserFieldsMD = new List<EvbetixUserFieldsMDClass>();
            }
            /// <summary>
            /// Shows the raw table name followed by a fixed system marker, which sets these entries
            /// apart from user tables in a list display.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0} [SYSTEM]", m_strTableName);
            }
            #endregion
        }


        /// <summary>
        /// A user table with its description, table type and fields; name and description are
        /// shortened on read.
        /// </summary>
        [System.Serializable()]
        public class EvbetixUserTablesMDClass
        {
            #region Data Declarations
            string m_strTableDescription;
            string m_strTableName;
            SAPbobsCOM.BoUTBTableType m_eTableType;
            List<EvbetixUserFieldsMDClass> m_colEvbetixUserFieldsMD;
            #endregion
            #region Public Properties
            /// <summary>
            /// Returns at most the first 30 characters of the stored description; for a
            /// 40-character text the XML receives only the first 30.
            /// </summary>
            public string TableDescription
            {
                get
                {
                    if ((m_strTableDescription != null))
                    {
                        if (m_strTableDescription.Length > 30)
                            return m_strTableDescription.Substring(0, 30);
                        else
                            return m_strTableDescription;
                    }
                    return m_strTableDescription;
                }
                set { m_strTableDescription = value; }
            }
            /// <summary>
            /// Returns at most the first 19 characters of the stored name; a 22-character name
            /// comes back as its first 19 characters, and null stays null.
            /// </summary>
            public string TableName
            {
                get
                {
                    if ((m_strTableName != null))
                    {
                        if (m_strTableName.Length > 19)
                            return m_strTableName.Substring(0, 19);
                        else
                            return m_strTableName;
                    }
                    return m_strTableName;
                }
                set { m_strTableName = value; }
            }
            public SAPbobsCOM.BoUTBTableType TableType
            {
                get { return m_eTableType; }
                set { m_eTableType = value; }
            }
            [XmlElement(IsNullable = true)]
            public List<EvbetixUserFieldsMDClass> EvbetixUserFieldsMD
            {
                get { return m_colEvbetixUserFieldsMD; }
                set { m_colEvbetixUserFieldsMD = value; }
            }
            #endregion
            #region Methods
            public EvbetixUserTablesMDClass()
            {
                m_colEvbetixUserFieldsMD = new List<EvbetixUserFieldsMDClass>();
            }
            /// <summary>
            /// Uses the raw fields, so the text shown here can be longer than what the TableName
            /// and TableDescription getters return or what gets serialized.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0} - {1}", m_strTableName, m_strTableDescription);
            }
            #endregion
        }

        /// <summary>
        /// One user field definition, shared by system tables and user tables; Name and Description
        /// are shortened on read, and the numeric sizes, field ID, type and subtype are kept as
        /// given.
        /// </summary>
        [System.Serializable()]
        public class EvbetixUserFieldsMDClass
        {
            #region Data Declarations
            string m_strDefaultValue;
            string m_strDescription;
            int m_iEditSize;
            int m_iFieldID;
            string m_strLinkedTable;
            SAPbobsCOM.BoYesNoEnum m_eMandatory;
            string m_strName;
            int m_iSize;
            SAPbobsCOM.BoFldSubTypes m_eSubType;
            SAPbobsCOM.BoFieldTypes m_eType;
            List<EvbetixValidValuesMDClass> m_colValidValues;

            #endregion

            #region Public Properties
            public string DefaultValue
            {
                get { return m_strDefaultValue; }
                set { m_strDefaultValue = value; }
            }
            /// <summary>
            /// Returns at most the first 30 characters of the stored description, the same limit as
            /// a user table's description.
            /// </summary>
            public string Description
            {
                get
                {
                    if ((m_strDescription != null))
                    {
                        if (m_strDescription.Length > 30)
                            return m_strDescription.Substring(0, 30);
                        else
                            return m_strDescription;
                    }
                    return m_strDescription;
                }
                set { m_strDescription = value; }
            }
            public int EditSize
            {
                get { return m_iEditSize; }
                set { m_iEditSize = value; }
            }
            public int FieldID
            {
                get { return m_iFieldID; }
                set { m_iFieldID = value; }
            }
            public string LinkedTable
            {
                get { return m_strLinkedTable; }
                set { m_strLinkedTable = value; }
            }
            public SAPbobsCOM.BoYesNoEnum Mandatory
            {
                get { return m_eMandatory; }
                set { m_eMandatory = value; }
            }
            /// <summary>
            /// Returns at most the first 18 characters of the stored field name; a 21-character
            /// name yields its first 18 characters, and null stays null.
            /// </summary>
            public string Name
            {
                get
                {
                    if ((m_strName != null))
                    {
                        if (m_strName.Length > 18)
                            return m_strName.Substring(0, 18);
                        else
                            return m_strName;
                    }
                    return m_strName;
                }
                set { m_strName = value; }
            }
            public int Size
            {
                get { return m_iSize; }
                set { m_iSize = value; }
            }
            public SAPbobsCOM.BoFldSubTypes SubType
            {
                get { return m_eSubType; }
                set { m_eSubType = value; }
            }
            public SAPbobsCOM.BoFieldTypes Type
            {
                get { return m_eType; }
                set { m_eType = value; }
            }
            /// <summary>
            /// Holds the value and description pairs for the field; it starts empty, and an empty
            /// list writes no ValidValues elements.
            /// </summary>
            [XmlElement(IsNullable = true)]
            public List<EvbetixValidValuesMDClass> ValidValues
            {
                get { return m_colValidValues; }
                set { m_colValidValues = value; }
            }
            #endregion

            /// <summary>
            /// Creates only the valid-values list; every other member keeps its type default until
            /// it is assigned.
            /// </summary>
            public EvbetixUserFieldsMDClass()
            {
                m_colValidValues = new List<EvbetixValidValuesMDClass>();
            }

            /// <summary>
            /// Auto-property stored next to LinkedTable, with no shortening or check applied.
            /// </summary>
            public string LinkedUDO { get; set; }
        }

        /// <summary>
        /// One allowed value of a user field, given as its stored value and description, both kept
        /// exactly as assigned.
        /// </summary>
        [System.Serializable()]
        public class EvbetixValidValuesMDClass
        {
            #region Data Declarations
            string m_strDescription;
            string m_strValue;
            #endregion
            #region Public Properties
            public string Description
            {
                get { return m_strDescription; }
                set { m_strDescription = value; }
            }
            public string Value
            {
                get { return m_strValue; }
                set { m_strValue = value; }
            }
            #endregion
        }
        #endregion
    }
}
