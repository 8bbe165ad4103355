using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Data.SqlClient;

namespace IXRENOR.EVBETIX
{
    /// <summary>
    /// Diese Klasse enthält Basis-Funktionalitäten der SAP B1-UserInterface API<br></br>
    /// 
    /// <para>Diese Keine Methode verwendet als Param den EVBETIX-Type <see cref="SAPbouiCOM"/>.<see cref="Form"/> ByRef, da vorher 
    /// immer das Gewünschte Form über eine bereits implementierte Methode (z.B. über die <see cref=" CreateForm"/> Methode aus einer XML-Datei) geladen wurde.</para> 
    /// 
    /// <para>Diese Klasse beinhaltet <b>keine</b> Methoden-Rufe zu der UserInterfaceAPI von SAP-Business-One, die einen EVBETIX-Type 
    /// <see cref="SAPbouiCOM.Matrix"/> oder <see cref="SAPbouiCOM.EditText"/> verwendet, wenn diese Types vom Typ 
    /// <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Matrix"/> oder <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.EditText"/> sind.</para>
    /// </summary>
    public class EvbetixUI : ISBOUI
    {

        /// <summary>
        /// Setzt die aktuell verwendete Datenbank.
        /// </summary>
        public EVBETIXCompanys ActualDataBase
        {
            set { m_clsActualDataBase = value; }
        }
        /// <summary>
        /// EVBETIX-Application
        /// </summary>
        private SAPbouiCOM.Application m_evbetixApplication;

        /// <summary>
        /// EVBETIX-Company
        /// </summary>
        private SAPbobsCOM.Company m_evbetixCompany;
        private SAPbouiCOM.ProgressBar oProgress = null;
        private evbetixMain evbetixMain;

        /// <summary>
        /// Text, Bitmap usw. kann nicht so einfach bearbeitet werden, weil diese je nach Auflösung eine andere Größe benötigen. 
        /// Da ja auf verschiedenen Rechnern unterschiedlich gearbeitet wird muss jedes Element anhand der aktuell von SAP verwendeten 
        /// Auflösung berechnet werden. Sämtliche Maße müssen um einen Faktor vergrößert bzw verkleinert werden. 
        /// Diesen Faktor berechne ich anhand der Font-Height.
        /// </summary>
        private List<FormItemPositionFactor> oFormItemPositionFactor = new List<FormItemPositionFactor>();

        private EVBETIXCompanys m_clsActualDataBase;

        /// <summary>
        /// Gibt an, ob die Datenbank unter HANA läuft.
        /// </summary>
        private bool bHana = true;

        /// <summary>
        /// Inbitialisierungs-Methode, sorgt dafür, dass große Teile der Klasse initialisiert sind und von allen Methoden verwendet werden können
        /// </summary>
        /// <param name="evbetixApplication"><see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Application"/> aus dem Framework</param>
        /// <param name="evbetixCompany"><see cref="SAPbobsCOM"/>.<see cref="SAPbobsCOM.Company"/> aus dem Framework</param>
        public EvbetixUI(ref SAPbouiCOM.Application evbetixApplication, ref SAPbobsCOM.Company evbetixCompany, bool Hana, evbetixMain oMain)
        {
            m_evbetixApplication = evbetixApplication;
            m_evbetixCompany = evbetixCompany;

            bHana = Hana;
            evbetixMain = oMain;

            GetFormItemPositionFactor();
        }

        /// <summary>
        /// Erstellt eine EVBETIX-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see> aus einem XML-Template.
        /// </summary>
        /// <param name="sFile">Pfad des XML-Templates</param>
        /// <param name="sUID">Eindeutige UID-Bezeichnung für das neue Formular (z.B. RechnungUI, LieferscheinUI etc...</param>
        /// <returns>SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see> ist ein EVBETIX-Type</returns>
        public string CreateFromXML(string sFile, string sUID)
        {
            //Den XML-Pfad angeben wo geframet werden soll
            string sPath = "Application/forms/action/form/@uid";

            //XML-File laden
            XmlDocument oXML = new XmlDocument();
            oXML.Load(sFile);

            //Setzen der eindeutigen UID im XML-File
            if (sUID != null)
            {
                try
                {
                    // If the XPath finds no uid attribute, SelectSingleNode returns null and the
                    // assignment throws. The exception is replaced by the translated message.
                    oXML.SelectSingleNode(sPath).InnerText = sUID;
                }
                catch
                {
                    throw new Exception((string)evbetixMain.Translation.GetText("E000", TranslationFieldTyp.Message, "FormUID kann nicht gesetzt werden.\r\nPfad exististiert nicht: ") + sPath);
                }
            }
            //XML-String erstellen aus der Datei
            string XMLString = oXML.InnerXml;

            //EVBETIX-Application Initialisieren und Form laden
            try
            {
                // Load errors only go to the status bar. The method still returns the UID as if
                // the form had been created.
                m_evbetixApplication.LoadBatchActions(ref XMLString);
            }
            catch (Exception ex)
            {
                m_evbetixApplication.StatusBar.SetText((string)evbetixMain.Translation.GetText("E000", TranslationFieldTyp.Message, "Fehler beim Laden der Maske: ") + ex.Message, SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
            }

            //Die Form zurückgeben, die eben geladen wurde.
            return oXML.SelectSingleNode(sPath).InnerText;
        }

        /// <summary>
        /// Erstellt eine EVBETIX-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see> aus einem XML-Template.
        /// </summary>
        /// <param name="FileStream"></param>
        /// <param name="sUID">Eindeutige UID-Bezeichnung für das neue Formular (z.B. RechnungUI, LieferscheinUI etc...</param>
        /// <returns>SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see> ist ein EVBETIX-Type</returns>
        public string CreateFromXML(System.IO.Stream FileStream, string sUID)
        {
            //Den XML-Pfad angeben wo geframet werden soll
            string sPath = "Application/forms/action/form/@uid";

            //XML-File laden
            XmlDocument oXML = new XmlDocument();
            // The reader is closed after reading, which also closes the caller's stream.
            System.IO.StreamReader oSReader = new System.IO.StreamReader(FileStream);
            oXML.LoadXml(oSReader.ReadToEnd());
            oSReader.Close();

            //Setzen der eindeutigen UID im XML-File
            if (sUID != null)
            {
                try
                {
                    oXML.SelectSingleNode(sPath).InnerText = sUID;
                }
                catch
                {
                    throw new Exception((string)evbetixMain.Translation.GetText("E000", TranslationFieldTyp.Message, "FormUID kann nicht gesetzt werden.\r\nPfad exististiert nicht: ") + sPath);
                }
            }
            //XML-String erstellen aus der Datei
            string XMLString = oXML.InnerXml;

            //EVBETIX-Application Initialisieren und Form laden
            try
            {
                m_evbetixApplication.LoadBatchActions(ref XMLString);
            }
            catch (Exception ex)
            {
                m_evbetixApplication.StatusBar.SetText((string)evbetixMain.Translation.GetText("E000", TranslationFieldTyp.Message, "Fehler beim Laden der Maske: ") + ex.Message, SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
            }

            //Die Form zurückgeben, die eben geladen wurde.
            return oXML.SelectSingleNode(sPath).InnerText;
        }


        /// <summary>
        /// Lädt über die SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see> ein Formular und gibt das angegebene SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see> 
        /// als Objekt zurück.
        /// </summary>
        /// <param name="XmlString">Das zu ladende XML-String-Dokument (Inhalt des Formulars)</param>
        /// <param name="UniqueID">Das zu ladende XML-String-Dokument (Inhalt des Formulars)</param>
        /// <param name="bDeleteFormPosition">gibt an dass die Position des Formulars aus dem XML-Template entfernt werden soll (SAP merkt sich immer die letzte Formular-Größe bei UserForms)</param>
        /// <returns>Gibt die UniqueID des Formulars aus</returns>
        public string CreateForm(string XmlString, string UniqueID, bool bDeleteFormPosition)
        {
            return this.CreateForm(XmlString, UniqueID, true, bDeleteFormPosition, true, true);
        }
        /// <summary>
        /// Lädt über die SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see> ein Formular und gibt das angegebene SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see> 
        /// als Objekt zurück.
        /// </summary>
        /// <param name="XmlString">Das zu ladende XML-String-Dokument (Inhalt des Formulars)</param>
        /// <param name="UniqueID">Das zu ladende XML-String-Dokument (Inhalt des Formulars)</param>
        /// <returns>Gibt die UniqueID des Formulars aus</returns>
        public string CreateForm(string XmlString, string UniqueID)
        {
            return this.CreateForm(XmlString, UniqueID, true, true, true, true);
        }
        /// <summary>
        /// Lädt über die SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see> ein Formular und gibt das angegebene SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see> als 
        /// Objekt zurück.
        /// </summary>
        /// <param name="XmlString">Das zu ladende XML-String-Dokument (Inhalt des Formulars)</param>
        /// <param name="UniqueID">Das zu ladende XML-String-Dokument (Inhalt des Formulars)</param>
        /// <param name="ShowException">gibt an, ob eine Fehlermeldung auftetreten soll!!</param>
        /// <param name="bDeleteFormPosition">gibt an dass die Position des Formulars aus dem XML-Template entfernt werden soll (SAP merkt sich immer die letzte Formular-Größe bei UserForms)</param>
        /// <returns>Gibt die UniqueID des Formulars aus</returns>
        public string CreateForm(string XmlString, string UniqueID, bool ShowException, bool bDeleteFormPosition)
        {
            return this.CreateForm(XmlString, UniqueID, ShowException, bDeleteFormPosition, true, true);
        }
        /// <summary>
        /// Lädt über die SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see> ein Formular und gibt das angegebene SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see> als 
        /// Objekt zurück.
        /// </summary>
        /// <param name="XmlString">Das zu ladende XML-String-Dokument (Inhalt des Formulars)</param>
        /// <param name="UniqueID">Das zu ladende XML-String-Dokument (Inhalt des Formulars)</param>
        /// <param name="ShowException">gibt an, ob eine Fehlermeldung auftetreten soll!!</param>
        /// <param name="bDeleteFormPosition">gibt an dass die Position des Formulars aus dem XML-Template entfernt werden soll (SAP merkt sich immer die letzte Formular-Größe bei UserForms)</param>
        /// <param name="bDeleteMatrixParams">gibt an dass die Matrix-Paramter übergeben werden sollen (TitleHeight und cellHeight)</param>
        /// <returns>Gibt die UniqueID des Formulars aus</returns>
        public string CreateForm(string XmlString, string UniqueID, bool ShowException, bool bDeleteFormPosition, bool bDeleteMatrixParams, bool bDeleteFormColor)
        {
            //Den XML-Pfad angeben wo geframet werden soll
            string sPath = "Application/forms/action/form/@uid";
            string sPathTop = "Application/forms/action/form/@top";
            string sPathLeft = "Application/forms/action/form/@left";
            string sPathColor = "Application/forms/action/form/@color";
            string sPathHight = "Application/forms/action/form/@height";

            int iHeight = 0;

            //XmlDocument initialisieren aus dem InputParam XmlString
            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(XmlString);

            // With a null UniqueID the template is loaded unchanged, and Forms.Item(null) below
            // fails into the catch. The method then returns the uid already in the XML.
            if (UniqueID != null)
            {
                //Feld XML-String hat bereits das Feld "uid=", damit sich gleiche Formulare öffnen 
                //dieser Wert wird aber im Code ersetzt durch den angegebenen Wert!!

                //Den uid-Wert setzen 
                try
                {
                    // A missing or non-numeric height leaves iHeight at 0, which skips the desktop
                    // height check below.
                    if (xDoc.SelectSingleNode(sPathHight) != null)
                    {
                        iHeight = Int32.Parse(xDoc.SelectSingleNode(sPathHight).InnerText);
                    }
                }
                catch { }
                try
                {
                    xDoc.SelectSingleNode(sPath).InnerText = UniqueID;

                    if (bDeleteFormPosition)
                    {
                        try
                        {
                            //Die x-Achse Werte aus XML entfernen, bei UserForms wird die zuletzt angezeigte Position 
                            //aus der DB geladen!! somit können unterschiedlich große Bildschirm nicht funktionieren!
                            xDoc.SelectSingleNode("Application/forms/action/form").Attributes.Remove((XmlAttribute)xDoc.SelectSingleNode(sPathTop));
                            xDoc.SelectSingleNode("Application/forms/action/form").Attributes.Remove((XmlAttribute)xDoc.SelectSingleNode(sPathLeft));

                            //Die Farbe Weiß darf nicht entfernt werden, sonst wird die Form schwarz, das kann man unterbinden, indem der falg bDeleteFormColor auf false gesetzt wird,
                            //ansonsten wird auch die Farbe entfernt und ist keine weiße Farbe vorhanden, dann wird wieder die Farbe der zuletzt geöffneten Form genommen und kann zu Problemen führen
                            if (bDeleteFormColor)
                            {
                                xDoc.SelectSingleNode("Application/forms/action/form").Attributes.Remove((XmlAttribute)xDoc.SelectSingleNode(sPathColor));
                            }
                        }
                        catch
                        {
                        }
                    }

                    //bei den Tabellen die Paramter TitleHeight und cellHeight entfernen, da ansonsten die Zeilenhöher und Titelhöhe passt nicht mehr
                    //zum neu eingestellten FontSize
                    if (bDeleteMatrixParams)
                    {
                        // Type 127 is the item type used for matrices in these templates. For each
                        // one, titleHeight and cellHeight are removed so that SAP derives them
                        // from the current font.
                        XmlNodeList Elements = xDoc.SelectNodes("Application/forms/action/form/items/action/item[@type='127']/specific");

                        foreach (XmlNode oNode in Elements)
                        { 
                           oNode.Attributes.Remove(oNode.Attributes["titleHeight"]);
                           oNode.Attributes.Remove(oNode.Attributes["cellHeight"]);
                        } 
                    }
                }
                catch
                {
                    throw new Exception((string)evbetixMain.Translation.GetText("E000", TranslationFieldTyp.Message, "FormUID kann nicht gesetzt werden.\r\nPfad exististiert nicht: ") + sPath);
                }
            }

            //XML-String erstellen aus dem xDoc-Objekt
            string sNewXmlString = xDoc.InnerXml;

            //SAP-Application Initialisieren und Form aus dem XML-String laden
            SAPbouiCOM.Form Form;

            try
            {
                m_evbetixApplication.LoadBatchActions(ref sNewXmlString);

                //Die Form zurückgeben, die eben geladen wurde.
                Form = m_evbetixApplication.Forms.Item(UniqueID);

                // This applies only when the template height exceeds the desktop height minus 50.
                // The form is then shrunk to the desktop height minus 25, so for a desktop of 800
                // it becomes 775.
                if (iHeight != 0 && iHeight > m_evbetixApplication.Desktop.Height - 50)
                {
                    Form.Height = m_evbetixApplication.Desktop.Height - 25;
                }
            }
            catch (Exception ex)
            {
                if (ShowException)
                {
                    m_evbetixApplication.StatusBar.SetText((string)evbetixMain.Translation.GetText("E000", TranslationFieldTyp.Message, "Fehler beim Laden der Maske: ") + ex.Message, SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
                }
            }

            return xDoc.SelectSingleNode(sPath).InnerText;
        }

        /// <summary>
        /// Erstellt aus dem angegebenen XML-String heraus ein SAPbouiCOM.Form-Objekt und passt dynamisch Höhe und Breite der Form
        /// an die FontSize an, damit auch auf unterschidlichen PCs einheitliche Formen gezeigt werden
        /// </summary>
        /// <param name="XmlString">Das zu ladende XML-String-Dokument (Inhalt des Formulars)</param>
        /// <param name="UniqueID">die einzigartige Form-ID, die gesetzt werden soll</param>
        /// <param name="bDeleteFormPosition">gibt an dass die Position des Formulars aus dem XML-Template entfernt werden soll (SAP merkt sich immer die letzte Formular-Größe bei UserForms)</param>
        /// <returns>Gibt ein SAPbouiCOM.Form-Objekt mit dynamiesche Höhe und Breite zurück!</returns>
        public SAPbouiCOM.Form CreateFormDynamic(string XmlString, string UniqueID, bool bDeleteFormPosition)
        {
            return this.CreateFormDynamic(XmlString, UniqueID, true, bDeleteFormPosition, true);
        }
        /// <summary>
        /// Erstellt aus dem angegebenen XML-String heraus ein SAPbouiCOM.Form-Objekt und passt dynamisch Höhe und Breite der Form
        /// an die FontSize an, damit auch auf unterschidlichen PCs einheitliche Formen gezeigt werden
        /// </summary>
        /// <param name="XmlString">Das zu ladende XML-String-Dokument (Inhalt des Formulars)</param>
        /// <param name="UniqueID">die einzigartige Form-ID, die gesetzt werden soll</param>
        /// <returns>Gibt ein SAPbouiCOM.Form-Objekt mit dynamiesche Höhe und Breite zurück!</returns>
        public SAPbouiCOM.Form CreateFormDynamic(string XmlString, string UniqueID)
        {
            return this.CreateFormDynamic(XmlString, UniqueID, true, true, true);
        }
        /// <summary>
        /// Erstellt aus dem angegebenen XML-String heraus ein SAPbouiCOM.Form-Objekt und passt dynamisch Höhe und Breite der Form
        /// an die FontSize an, damit auch auf unterschidlichen PCs einheitliche Formen gezeigt werden
        /// </summary>
        /// <param name="XmlString">Das zu ladende XML-String-Dokument (Inhalt des Formulars)</param>
        /// <param name="UniqueID">die einzigartige Form-ID, die gesetzt werden soll</param>
        /// <param name="ShowException">gibt an, ob eine Fehlermeldung auftetreten soll!!</param>
        /// <param name="bDeleteFormPosition">gibt an dass die Position des Formulars aus dem XML-Template entfernt werden soll (SAP merkt sich immer die letzte Formular-Größe bei UserForms)</param>
        /// <returns>Gibt ein SAPbouiCOM.Form-Objekt mit dynamiesche Höhe und Breite zurück!</returns>
        public SAPbouiCOM.Form CreateFormDynamic(string XmlString, string UniqueID, bool ShowException, bool bDeleteFormPosition)
        {
            return this.CreateFormDynamic(XmlString, UniqueID, ShowException, bDeleteFormPosition, true);
        }
        /// <summary>
        /// Erstellt aus dem angegebenen XML-String heraus ein SAPbouiCOM.Form-Objekt und passt dynamisch Höhe und Breite der Form
        /// an die FontSize an, damit auch auf unterschidlichen PCs einheitliche Formen gezeigt werden
        /// </summary>
        /// <param name="XmlString">Das zu ladende XML-String-Dokument (Inhalt des Formulars)</param>
        /// <param name="UniqueID">die einzigartige Form-ID, die gesetzt werden soll</param>
        /// <param name="ShowException">gibt an, ob eine Fehlermeldung auftetreten soll!!</param>
        /// <param name="bDeleteFormPosition">gibt an dass die Position des Formulars aus dem XML-Template entfernt werden soll (SAP merkt sich immer die letzte Formular-Größe bei UserForms)</param>
        /// <param name="bDeleteMatrixParams">gibt an dass die Matrix-Paramter übergeben werden sollen (TitleHeight und cellHeight)</param>
        /// <returns>Gibt ein SAPbouiCOM.Form-Objekt mit dynamiesche Höhe und Breite zurück!</returns>
        public SAPbouiCOM.Form CreateFormDynamic(string XmlString, string UniqueID, bool ShowException, bool bDeleteFormPosition, bool bDeleteMatrixParams)
        {
            return this.CreateFormDynamic(XmlString, UniqueID, ShowException, bDeleteFormPosition, bDeleteMatrixParams, true);
        }
        /// <summary>
        /// Erstellt aus dem angegebenen XML-String heraus ein SAPbouiCOM.Form-Objekt und passt dynamisch Höhe und Breite der Form
        /// an die FontSize an, damit auch auf unterschidlichen PCs einheitliche Formen gezeigt werden
        /// </summary>
        /// <param name="XmlString">Das zu ladende XML-String-Dokument (Inhalt des Formulars)</param>
        /// <param name="UniqueID">die einzigartige Form-ID, die gesetzt werden soll</param>
        /// <param name="ShowException">gibt an, ob eine Fehlermeldung auftetreten soll!!</param>
        /// <param name="bDeleteFormPosition">gibt an dass die Position des Formulars aus dem XML-Template entfernt werden soll (SAP merkt sich immer die letzte Formular-Größe bei UserForms)</param>
        /// <param name="bDeleteMatrixParams">gibt an dass die Matrix-Paramter übergeben werden sollen (TitleHeight und cellHeight)</param>
        /// <param name="bDeleteFormColor">gibt an dass die Farbe der Form übergeben werden soll (das Form wird ohne Farbe ggf schwarz)</param>
        /// <returns>Gibt ein SAPbouiCOM.Form-Objekt mit dynamiesche Höhe und Breite zurück!</returns>
        public SAPbouiCOM.Form CreateFormDynamic(string XmlString, string UniqueID, bool ShowException, bool bDeleteFormPosition, bool bDeleteMatrixParams, bool bDeleteFormColor)
        {
            //bereitstellen des Rückgabeparamters
            SAPbouiCOM.Form oForm = null;

            //Den XML-Pfad angeben wo geframet werden soll
            string sPath = "Application/forms/action/form/@uid";
            string sPathTop = "Application/forms/action/form/@top";
            string sPathLeft = "Application/forms/action/form/@left";
            string sPathColor = "Application/forms/action/form/@color";
            string sPathHight = "Application/forms/action/form/@height";

            //XmlDocument initialisieren aus dem InputParam XmlString
            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(XmlString);

            int height = -1;
            int width = -1;
            int client_height = -1;
            int client_width = -1;

            if (UniqueID != null)
            {
                //Feld XML-String hat bereits das Feld "uid=", damit sich gleiche Formulare öffnen 
                //dieser Wert wird aber im Code ersetzt durch den angegebenen Wert!!

                //Den uid-Wert setzen 
                try
                {
                    if (xDoc.SelectSingleNode(sPathHight) != null)
                    {
                        // The parsed value is discarded. The form height for the later resize
                        // comes from the form node below.
                        int.Parse(xDoc.SelectSingleNode(sPathHight).InnerText);
                    }
                }
                catch { }
                try
                {
                    xDoc.SelectSingleNode(sPath).InnerText = UniqueID;

                    if (bDeleteFormPosition)
                    {
                        try
                        {

                            //Die x-Achse Werte aus XML entfernen, bei UserForms wird die zuletzt angezeigte Position 
                            //aus der DB geladen!! somit können unterschiedlich große Bildschirm nicht funktionieren!
                            xDoc.SelectSingleNode("Application/forms/action/form").Attributes.Remove((XmlAttribute)xDoc.SelectSingleNode(sPathTop));
                            xDoc.SelectSingleNode("Application/forms/action/form").Attributes.Remove((XmlAttribute)xDoc.SelectSingleNode(sPathLeft));

                            //Die Farbe Weiß darf nicht entfernt werden, sonst wird die Form schwarz, das kann man unterbinden, indem der falg bDeleteFormColor auf false gesetzt wird,
                            //ansonsten wird auch die Farbe entfernt und ist keine weiße Farbe vorhanden, dann wird wieder die Farbe der zuletzt geöffneten Form genommen und kann zu Problemen führen
                            if (bDeleteFormColor)
                            {
                                xDoc.SelectSingleNode("Application/forms/action/form").Attributes.Remove((XmlAttribute)xDoc.SelectSingleNode(sPathColor));
                            }
                        }
                        catch
                        {
                        }
                    }
                    if (bDeleteMatrixParams)
                    {
                        //bei den Tabellen die Paramter TitleHeight und cellHeight entfernen, da ansonsten die Zeilenhöher und Titelhöhe passt nicht mehr
                        //zum neu eingestellten FontSize
                        XmlNodeList Elements = xDoc.SelectNodes("Application/forms/action/form/items/action/item[@type='127']/specific");

                        foreach (XmlNode oNode in Elements)
                        {
                            XmlAttribute attrib;
                            attrib = oNode.Attributes["titleHeight"];
                            oNode.Attributes.Remove(attrib);
                            attrib = oNode.Attributes["cellHeight"];
                            oNode.Attributes.Remove(attrib);
                        }

                    }

                    //Anpassung der höhe, dynamisch angeben
                    //Skalierungsfaktor für Fontgröße berechnen, um xml anzupassen
                    decimal fHeightMultiplier = System.Convert.ToDecimal(m_evbetixApplication.FontHeight) / 10;
                    decimal fTopMultiplier = fHeightMultiplier;
                    decimal fLeftMultiplier = fHeightMultiplier;
                    decimal fBottomMultiplier = fHeightMultiplier;
                    decimal fRightMultiplier = fHeightMultiplier;

                    System.Xml.XmlNode oFormXML = xDoc.SelectSingleNode("/Application/forms/action[attribute::type='add']/form");

                    if (oFormXML != null)
                    {

                        // If an attribute is missing, the indexer returns null and the resulting
                        // exception goes to the outer catch, which rethrows it as a UID error.
                        // Every form in a template therefore needs height, width, client_height
                        // and client_width.
                        int.TryParse(oFormXML.Attributes["height"].InnerText, out height);
                        int.TryParse(oFormXML.Attributes["width"].InnerText, out width);
                        int.TryParse(oFormXML.Attributes["client_height"].InnerText, out client_height);
                        int.TryParse(oFormXML.Attributes["client_width"].InnerText, out client_width);

                        // The title and frame size is the difference between outer and client
                        // size, for example 400 - 370 = 30. It is kept unscaled and added back
                        // after the client area has been scaled.
                        int iBarHeight = height - client_height;
                        int iBarWidth = width - client_width;

                        //Neue Höhe ausrechnen aus FormItemPositionFactor
                        if (client_height > -1 && client_width > -1)
                        {
                            // The client area is scaled by FontHeight / 10. At FontHeight 12 the
                            // factor is 1.2, so client_height 370 becomes 444 and height becomes
                            // 444 + 30 = 474.
                            client_height = Convert.ToInt32(decimal.Round(Convert.ToDecimal(client_height) * fRightMultiplier, 0, MidpointRounding.AwayFromZero));
                            client_width = Convert.ToInt32(decimal.Round(Convert.ToDecimal(client_width) * fBottomMultiplier, 0, MidpointRounding.AwayFromZero));

                            height = client_height + iBarHeight;
                            width = client_width + iBarWidth;

                            //Neue Höhe und Breite in XML setzen
                            oFormXML.Attributes["client_height"].InnerText = client_height.ToString();
                            oFormXML.Attributes["height"].InnerText = height.ToString();
                            oFormXML.Attributes["client_width"].InnerText = client_width.ToString();
                            oFormXML.Attributes["width"].InnerText = width.ToString();
                        }
                    }

                    //Postion anpassen in der Maske
                    XmlNodeList oItems = xDoc.SelectNodes("/Application/forms/action/form/items/action[attribute::type='add']/item");

                    foreach (XmlNode oItem in oItems)
                    {
                        int iTopOrig = -1;
                        int iLeftOrig = -1;
                        int iWidthOrig = -1;
                        int iHeightOrig = -1;

                        // Every item needs top, left, width and height attributes. If one is
                        // missing, the null attribute throws and ends in the UID error below.
                        // Negative values are left unscaled.
                        if (int.TryParse(oItem.Attributes["top"].InnerText, out iTopOrig) && iTopOrig > -1)
                        {
                            // AwayFromZero rounding: at factor 1.2, top 5 becomes 6 and top 15
                            // becomes 18. Values halfway between, such as 7.5, round up to 8.
                            oItem.Attributes["top"].InnerText = Convert.ToInt32(decimal.Round(Convert.ToDecimal(iTopOrig) * fTopMultiplier, 0, MidpointRounding.AwayFromZero)).ToString();
                        }
                        if (int.TryParse(oItem.Attributes["left"].InnerText, out iLeftOrig) && iLeftOrig > -1)
                        {
                            oItem.Attributes["left"].InnerText = Convert.ToInt32(decimal.Round(Convert.ToDecimal(iLeftOrig) * fLeftMultiplier, 0, MidpointRounding.AwayFromZero)).ToString();
                        }
                        if (int.TryParse(oItem.Attributes["width"].InnerText, out iWidthOrig) && iWidthOrig > -1)
                        {
                            oItem.Attributes["width"].InnerText = Convert.ToInt32(decimal.Round(Convert.ToDecimal(iWidthOrig) * fBottomMultiplier, 0, MidpointRounding.AwayFromZero)).ToString();
                        }
                        if (int.TryParse(oItem.Attributes["height"].InnerText, out iHeightOrig) && iHeightOrig > -1)
                        {
                            oItem.Attributes["height"].InnerText = Convert.ToInt32(decimal.Round(Convert.ToDecimal(iHeightOrig) * fRightMultiplier, 0, MidpointRounding.AwayFromZero)).ToString();
                        }
                    }
                }
                catch
                {
                    throw new Exception((string)evbetixMain.Translation.GetText("E000", TranslationFieldTyp.Message, "FormUID kann nicht gesetzt werden.\r\nPfad exististiert nicht: ") + sPath);
                }
            }


            //XML-String erstellen aus dem xDoc-Objekt
            string sNewXmlString = xDoc.InnerXml;


            //SAP-Application Initialisieren und Form aus dem XML-String laden

            try
            {
                m_evbetixApplication.LoadBatchActions(ref sNewXmlString);

                //Die Form zurückgeben, die eben geladen wurde.
                oForm = m_evbetixApplication.Forms.Item(UniqueID);

                // If SAP opened the form smaller than the scaled client size, it is enlarged by a
                // further 25 scaled units in each direction. At factor 1.2 that adds 30.
                if ((height > -1 && oForm.ClientHeight < client_height) || (width > -1 && oForm.ClientWidth < client_width))
                {
                    if (client_height > -1 && client_width > -1)
                    {
                        client_width = client_width + GetDynamicWidth(25);
                        client_height = client_height + GetDynamicHeight(25);

                        oForm.Resize(client_width, client_height);
                        oForm.Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
                if (ShowException)
                {
                    m_evbetixApplication.StatusBar.SetText((string)evbetixMain.Translation.GetText("E000", TranslationFieldTyp.Message, "Fehler beim Laden der Maske: ") + ex.Message, SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
                }
            }

            return oForm;
        }

        /// <summary>
        /// Lädt alle FontSize-Relevanten SapControls
        /// </summary>
        private void GetFormItemPositionFactor()
        {
            oFormItemPositionFactor = new List<FormItemPositionFactor>();

            // This factor is stored in the list, but the GetDynamic methods do not read it. They
            // recompute it from the current FontHeight on every call, so font changes made at
            // runtime take effect there.
            decimal fHeightMultiplier = System.Convert.ToDecimal(m_evbetixApplication.FontHeight) / 10;

            oFormItemPositionFactor.Add(new FormItemPositionFactor() { FontSize = m_evbetixApplication.FontHeight, FactorTop = fHeightMultiplier, FactorLeft = fHeightMultiplier, FactorWidth = fHeightMultiplier, FactorHeight = fHeightMultiplier });
        }

        /// <summary>
        /// Gibt die Obere Position als dynamische Werte zurück
        /// </summary>
        /// <param name="iBase">der Wert der zurückgegeben werden soll wird als Base genommen und um den aktuellen Fontfaktor vergrößert</param>
        /// <returns>der dynamische TopWert als int</returns>
        public int GetDynamicTopPosition(int iBase)
        {
            int iResult = iBase;

            //aktuellen Faktor abrufen/bestimmen
            decimal fFactor = GetCurrentFormItemPositionFactor().FactorTop;

            // For example, iBase 25 at FontHeight 12 gives 25 × 1.2 = 30. At FontHeight 9 it gives
            // 22.5, which rounds to 23.
            iResult = Convert.ToInt32(decimal.Round(Convert.ToDecimal(iBase) * fFactor, 0, MidpointRounding.AwayFromZero));

            //Gibt die neue Position zurück.
            return iResult; ;
        }

        /// <summary>
        /// Gibt die linke Position als dynamische Werte zurück
        /// </summary>
        /// <param name="iBase">der Wert der zurückgegeben werden soll wird als Base genommen und um den aktuellen Fontfaktor vergrößert</param>
        /// <returns>der dynamische LeftWert als int</returns>
        public int GetDynamicLeftPosition(int iBase)
        {
            int iResult = iBase;

            //aktuellen Faktor abrufen/bestimmen
            decimal fFactor = GetCurrentFormItemPositionFactor().FactorLeft;

            iResult = Convert.ToInt32(decimal.Round(Convert.ToDecimal(iBase) * fFactor, 0, MidpointRounding.AwayFromZero));

            //Gibt die neue Position zurück.
            return iResult; ;
        }

        /// <summary>
        /// Gibt die Breite als dynamische Werte zurück
        /// </summary>
        /// <param name="iBase">der Wert der zurückgegeben werden soll wird als Base genommen und um den aktuellen Fontfaktor vergrößert</param>
        /// <returns>der dynamische WidthWert als int</returns>
        public int GetDynamicWidth(int iBase)
        {
            int iResult = iBase;

            //aktuellen Faktor abrufen/bestimmen
            decimal fFactor = GetCurrentFormItemPositionFactor().FactorWidth;

            iResult = Convert.ToInt32(decimal.Round(Convert.ToDecimal(iBase) * fFactor, 0, MidpointRounding.AwayFromZero));

            //Gibt die neue Position zurück.
            return iResult;
        }

        /// <summary>
        /// Gibt die Höhe als dynamische Werte zurück
        /// </summary>
        /// <param name="iBase">der Wert der zurückgegeben werden soll wird als Base genommen und um den aktuellen Fontfaktor vergrößert</param>
        /// <returns>der dynamische HeightWert als int</returns>
        public int GetDynamicHeight(int iBase)
        {
            int iResult = iBase;

            //aktuellen Faktor abrufen/bestimmen
            decimal fFactor = GetCurrentFormItemPositionFactor().FactorHeight;

            iResult = Convert.ToInt32(decimal.Round(Convert.ToDecimal(iBase) * fFactor, 0, MidpointRounding.AwayFromZero));

            //Gibt die neue Position zurück.
            return iResult; ;
        }

        #region EVBETIX-Specific Methods

        private FormItemPositionFactor GetCurrentFormItemPositionFactor()
        {
            // This is computed fresh on every call, so the factor always follows the font height
            // currently set in the client.
            decimal fHeightMultiplier = System.Convert.ToDecimal(m_evbetixApplication.FontHeight) / 10;

            //Aktuellen Faktor festlegen
            FormItemPositionFactor oFormItemPositionFactor5 = new FormItemPositionFactor()
            {
                FontSize = m_evbetixApplication.FontHeight,
                FactorTop = fHeightMultiplier,
                FactorLeft = fHeightMultiplier,
                FactorWidth = fHeightMultiplier,
                FactorHeight = fHeightMultiplier
            };

            return oFormItemPositionFactor5;
        }

        /// <summary>
        /// Klasse zum bestimmern des aktuellen Factors.
        /// </summary>
        private class FormItemPositionFactor
        {
            /// <summary>
            /// Fontgröße
            /// </summary>
            public int FontSize { get; set; }
            /// <summary>
            /// Faktor für die obere Position
            /// </summary>
            public decimal FactorTop { get; set; }
            /// <summary>
            /// Faktor für die linke Position
            /// </summary>
            public decimal FactorLeft { get; set; }
            /// <summary>
            /// Faktor für die Höhe
            /// </summary>
            public decimal FactorHeight { get; set; }
            /// <summary>
            /// Faktor für die Breite
            /// </summary>
            public decimal FactorWidth { get; set; }
        }

        /// <summary>
        /// Öffnet ein EVBETIX-Standard-Formular (Eingabe oder Lieferantenrechnung, Angebot usw.)<br></br>
        /// Den MenuID und einen Suchstring
        /// </summary>
        /// <param name="sMenuID">de MenuID das gesucht werden soll, siehe Klasse <see cref="EVBETIXMenId"/>. Hierbei werden 
        /// nur drei Menü-Types erkannt: <see cref="EVBETIXMenId.INVOICE"/>, <see cref="EVBETIXMenId.ORDER"/>, <see cref="EVBETIXMenId.ASSEMBLING"/></param>
        /// <param name="sSearch">der Suchstring für das zu suchende Formular. Zur Zeit können nur drei Menü-Typen verwendet werden: 
        /// <see cref="EVBETIXMenId.INVOICE"/>, <see cref="EVBETIXMenId.ORDER"/>, <see cref="EVBETIXMenId.ASSEMBLING"/></param>
        public void OpenEVBETIXBeleg(string sMenuID, string sSearch)
        {
            // The form opened by this menu is found afterwards as the system form with the highest
            // "F_" number. This relies on no other system form being opened in between.
            m_evbetixApplication.ActivateMenuItem(sMenuID);

            //Hier muss das Form gesucht werden das soeben aufgegangen ist
            //z.B. F_277
            SAPbouiCOM.Form oNewForm = m_evbetixApplication.Forms.Item(GetLastOpenedSystemForm());

            // The form stays frozen while the mode and search value are set. The finally block
            // always unfreezes it, including on the early return for "3585", where Freeze(false)
            // is also called before the return.
            oNewForm.Freeze(true);

            try
            {
                //auf Suchmodus stellen
                oNewForm.Mode = SAPbouiCOM.BoFormMode.fm_FIND_MODE;

                SAPbouiCOM.EditText oEdit;
                switch (sMenuID)
                {
                    //EVBETIXMenId.INVOICE, EVBETIXMenId.ORDER, EVBETIXMenId.ASSEMBLING
                    case "2561":
                    // "2561" and "3073" share the search field "5".
                    case "3073":
                        //Standard Suche über die Rechnungsnummer
                        oEdit = (SAPbouiCOM.EditText)oNewForm.Items.Item("5").Specific;
                        oEdit.Value = sSearch;
                        break;
                    case "3585":
                        //Standard Suche über die Rechnungsnummer
                        oEdit = (SAPbouiCOM.EditText)oNewForm.Items.Item("10").Specific;
                        oEdit.Value = sSearch;
                        // For "3585", item "52" is clicked instead of "1", and the method returns
                        // early. The finally block still runs on that return.
                        oNewForm.Items.Item("52").Click();
                        oNewForm.Freeze(false);
                        oNewForm.Update();
                        return;
                    case "8449":
                        oEdit = (SAPbouiCOM.EditText)oNewForm.Items.Item("13").Specific;
                        oEdit.Value = sSearch;
                        break;
                    case "2566":
                        //Standard Suche über die Rechnungsnummer
                        oEdit = (SAPbouiCOM.EditText)oNewForm.Items.Item("74").Specific;
                        oEdit.Value = sSearch;
                        break;
                    case "2563":
                        oEdit = (SAPbouiCOM.EditText)oNewForm.Items.Item("5").Specific;
                        oEdit.Value = sSearch;
                        break;
                    default:
                        oEdit = (SAPbouiCOM.EditText)oNewForm.Items.Item("8").Specific;
                        oEdit.Value = sSearch;
                        break;
                }

                //Find-Button drücken, damit der folgende Beleg kommt
                //Find-Button ist immer Item 1
                oNewForm.Items.Item("1").Click();
            }
            catch (Exception ex)
            {
                m_evbetixApplication.StatusBar.SetText((string)evbetixMain.Translation.GetText("E000", TranslationFieldTyp.Message, "Fehler beim Öffnen des Beleges: ") + ex.Message, SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
            }
            finally
            {
                oNewForm.Freeze(false);
                oNewForm.Update();

            }

            return;

        }

        /// <summary>
        /// Gibt das zuletzt geöffnete SystemForm zurück.<br></br><br></br>
        /// Funktioniert!!
        /// </summary>
        /// <returns>die zuletzt geöffnete EVBETIX-SystemForm z.B. F_277</returns>
        public string GetLastOpenedSystemForm()
        {
            int maxNum = 0;

            //lädt alle System-Forms aus SAPB1-SE
            for (int II = 0; II < m_evbetixApplication.Forms.Count; II++)
            {
                // Only UIDs of the form "F_<number>" are considered. A suffix that is not numeric
                // makes ToInt32 throw out of the method.
                if (m_evbetixApplication.Forms.Item(II).UniqueID.StartsWith("F_"))
                {
                    int actualNum = System.Convert.ToInt32(m_evbetixApplication.Forms.Item(II).UniqueID.Split("_".ToCharArray())[1]);
                    if (actualNum > maxNum)
                    {
                        // Forms with Type 0 or 1 are skipped even when their number is higher.
                        if (m_evbetixApplication.Forms.Item(II).Type > 1)
                        {
                            maxNum = actualNum;
                        }
                    }
                }
            }

            // If no matching form exists, the result is "F_0".
            return "F_" + Convert.ToString(maxNum);
        }

        /// <summary>
        /// Gibt das zuletzt geöffnete UserForm zurück.<br></br>
        /// Funktioniert!!
        /// </summary>
        /// <returns>die zuletzt geöffnete EVBETIX-UserForm z.B. U_5</returns>
        public string GetLastOpenedUserForm()
        {
            int maxNum = 0;

            //lädt alle User-Forms aus SAPB1-SE
            for (int II = 0; II < m_evbetixApplication.Forms.Count; II++)
            {
                if (m_evbetixApplication.Forms.Item(II).UniqueID.StartsWith("U_"))
                {
                    int actualNum = System.Convert.ToInt32(m_evbetixApplication.Forms.Item(II).UniqueID.Split("_".ToCharArray())[1]);

                    if (actualNum > maxNum)
                    {
                        maxNum = actualNum;
                    }
                }
            }

            // If no user form is open, the result is "U_0".
            return "U_" + Convert.ToString(maxNum);
        }

        /// <summary>
        /// Gibt das aktuelle (aktive) Formular zurück
        /// </summary>
        /// <returns>aktueller Wert der ActiveForm</returns>
        public string GetActiveForm()
        {
            //wenn nur ein Wert kommen soll
            string sFormUID = "";

            for (int II = 0; II < m_evbetixApplication.Forms.Count; II++)
            {
                if (m_evbetixApplication.Forms.Item(II).Selected == true)
                {
                    sFormUID = m_evbetixApplication.Forms.Item(II).UniqueID;
                    break;
                }
            }
            // If no form is selected, the result is an empty string.
            return sFormUID;
        }

        /// <summary>
        /// Fügt ein MenuItem in SAPB1 ein. Achtung!! den obersten BaseItem nicht mit angeben, es wird sofort außerhalb von 
        /// SAPB1 eingefügt
        /// </summary>
        /// <param name="sBaseItem">oberstes Base-Item IMMMER ANGEBEN!!!</param>
        /// <param name="oMenuType">BoMenuType</param>
        /// <param name="sUID">UID des MenuItems</param>
        /// <param name="sDescription">Beschreibung des MenuItes</param>
        /// <param name="iPosition">Position des MenuItems</param>
        public void CreateMenuItem(string sBaseItem, SAPbouiCOM.BoMenuType oMenuType, string sUID, string sDescription, int iPosition)
        {
            try
            {
                // Existing menu UIDs are skipped, so repeated calls at startup do not add
                // duplicate entries. Errors from Exists are ignored, and the code then tries to
                // add the entry anyway.
                if (m_evbetixApplication.Menus.Exists(sUID))
                {
                    return;
                }
            }
            catch
            {
            }

            SAPbouiCOM.MenuCreationParams oMenuCreationParams =
                ((SAPbouiCOM.MenuCreationParams)(m_evbetixApplication.CreateObject(
                SAPbouiCOM.BoCreatableObjectType.cot_MenuCreationParams)));
            oMenuCreationParams.Type = oMenuType;
            oMenuCreationParams.UniqueID = sUID;
            oMenuCreationParams.String = sDescription;
            oMenuCreationParams.Position = iPosition;
            //Base Item eine Ebene höher oder Descendant oder Child
            SAPbouiCOM.MenuItem oMenuItem = m_evbetixApplication.Menus.Item(sBaseItem);
            SAPbouiCOM.Menus oMenus = oMenuItem.SubMenus;
            try
            {
                // Errors from AddEx are ignored, so a failed menu creation is silent.
                oMenus.AddEx(oMenuCreationParams);
            }
            catch
            {
            }

            // Form type 169 is the main menu form, as GetMenuFormUID also shows. It is updated so
            // that the new entry becomes visible.
            m_evbetixApplication.Forms.GetFormByTypeAndCount(169, 1).Update(); ;
            m_evbetixApplication.Forms.GetFormByTypeAndCount(169, 1).Refresh();
        }

        /// <summary>
        /// Fügt ein MenuItem in SAPB1 ein. Achtung!! den obersten BaseItem nicht mit angeben, es wird sofort außerhalb von 
        /// SAPB1 eingefügt
        /// </summary>
        /// <param name="oMenuType">BoMenuType</param>
        /// <param name="sUID">UID des MenuItems</param>
        /// <param name="sDescription">Beschreibung des MenuItes</param>
        /// <param name="iPosition">Position des MenuItems</param>
        public void CreateMenuItem(SAPbouiCOM.BoMenuType oMenuType, string sUID, string sDescription, int iPosition)
        {
            // Unlike the overload with a base item, an exception from Exists is not caught here.
            if (m_evbetixApplication.Menus.Exists(sUID))
            {
                return;
            }

            SAPbouiCOM.MenuCreationParams oMenuCreationParams =
                ((SAPbouiCOM.MenuCreationParams)(m_evbetixApplication.CreateObject(
                SAPbouiCOM.BoCreatableObjectType.cot_MenuCreationParams)));
            oMenuCreationParams.Type = oMenuType;
            oMenuCreationParams.UniqueID = sUID;
            oMenuCreationParams.String = sDescription;
            oMenuCreationParams.Position = iPosition;
            //Base Item eine Ebene höher oder Descendant oder Child
            SAPbouiCOM.MenuItem oMenuItem = m_evbetixApplication.Menus.Item(evbetixMain.FrameWorkName);
            SAPbouiCOM.Menus oMenus = oMenuItem.SubMenus;
            try
            {
                oMenus.AddEx(oMenuCreationParams);
            }
            catch
            {
            }
            m_evbetixApplication.Forms.GetFormByTypeAndCount(169, 1).Update(); ;
        }

        /// <summary>
        /// Fügt ein MenuItem in SAPB1 ein. Achtung!! den obersten BaseItem nicht mit angeben, es wird sofort außerhalb von 
        /// SAPB1 eingefügt
        /// </summary>
        /// <param name="BaseItem">oberstes Base-Item IMMMER ANGEBEN!!!</param>
        /// <param name="oMenuType">BoMenuType</param>
        /// <param name="sUID">UID des MenuItems</param>
        /// <param name="sDescription">Beschreibung des MenuItes</param>
        /// <param name="iPosition">Position des MenuItems</param>
        public void CreateMenuItem(int BaseItem, SAPbouiCOM.BoMenuType oMenuType, string sUID, string sDescription, int iPosition)
        {
            this.CreateMenuItem(BaseItem.ToString(), oMenuType, sUID, sDescription, iPosition);
        }

        /// <summary>
        /// Entfernt ein bestehendes MenuItem. Achtung, wird eines über das so hinzugefügte Menu-Item eingefügt verschwindet auch
        /// der gesamte Baum
        /// </summary>
        /// <param name="ItemUID">die UID des zu löschenden MenuItems</param>
        public void RemoveMenueItem(string ItemUID)
        {
            SAPbouiCOM.Menus oMenus = m_evbetixApplication.Menus;
            //Holt die MenuItem-Collection
            SAPbouiCOM.MenuItem oMenuItem = m_evbetixApplication.Menus.Item(ItemUID);

            oMenus.RemoveEx(ItemUID);
        }

        /// <summary>
        /// Erstellt einen Context-Eintrag in einem angegebenen SAP-Formular
        /// </summary>
        /// <param name="oForm">das Form-Objekt (siehe <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>) in dem der ContextEntry erstellt werden soll</param>
        /// <param name="sMenuID">die MenuItem-UID, die als Context-Menu-Eintrag eingefügt werden soll. Standard eine UID die u.a. in der 
        /// Datei MenuIDs.txt steht</param>
        /// <param name="oType">der zu verwendende Context-Eintrag-Type, siehe <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.BoMenuType"/></param>
        /// <param name="iPosition">die Position im Menubaum (0-Index basierend)</param>
        /// <param name="sText">der anzuzeigenden Text im Context-Menu-Eintrag</param>
        public void CreateContextEntry(ref SAPbouiCOM.Form oForm, string sMenuID, SAPbouiCOM.BoMenuType oType, int iPosition, string sText)
        {
            SAPbouiCOM.MenuCreationParams oMenuCreationParams;
            oMenuCreationParams = (SAPbouiCOM.MenuCreationParams)(m_evbetixApplication.CreateObject(
                SAPbouiCOM.BoCreatableObjectType.cot_MenuCreationParams));
            oMenuCreationParams.Type = oType;
            oMenuCreationParams.UniqueID = sMenuID;
            oMenuCreationParams.String = sText;
            oMenuCreationParams.Position = iPosition;
            oForm.Menu.AddEx(oMenuCreationParams);
        }

        /// <summary>
        /// Gibt die aktuelle Form-ID wieder, in der sich das Menu befindet -> UserForm z.B. U_1
        /// </summary>
        /// <returns>die aktuelle Form-ID vom Typ 169: Main-Menu</returns>
        public string GetMenuFormUID()
        {
            string sFormUID = "";
            for (int II = 0; II < m_evbetixApplication.Forms.Count; II++)
            {
                if (m_evbetixApplication.Forms.Item(II).Type == 169)
                {
                    sFormUID = m_evbetixApplication.Forms.Item(II).UniqueID;
                    break;
                }
            }
            return sFormUID;
        }

        /// <summary>
        /// Öffnet die Entwurfsbelege und kann dabei selektieren (für die Übersicht der eingefügten Objekte) zu den verschiedenen 
        /// Veräuf/Einkaufsblätter über Zahlungsvorschläge und Erstellung die Selektion durchzuführen!!
        /// </summary>
        /// <param name="sNewDocNum">welche von den bereit vorhandenen "radioButton" gedrückt werden soll (siehe <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.CheckBox.GroupWith">RadioButton</see>, optional</param>
        /// <param name="sNewDocDescription">welche "description" vom Objekt (Auftrag, Rechnung usw.) in der Entwurfsbeleg-View selektiert werden soll</param>
        public void OpenDraft(string sNewDocNum, string sNewDocDescription)
        {
            this.OpenDraft(sNewDocNum, sNewDocDescription, (string)null, false);
        }

        /// <summary>
        /// Öffnet die Entwurfsbelege und kann dabei selektieren (für die Übersicht der eingefügten Objekte) zu den verschiedenen 
        /// Veräuf/Einkaufsblätter über Zahlungsvorschläge und Erstellung die Selektion durchzuführen!!
        /// </summary>
        /// <param name="sNewDocDescription">welche "description" vom Objekt (Auftrag, Rechnung usw.) in der Entwurfsbeleg-View selektiert werden soll</param>
        public void OpenDraft(string sNewDocDescription)
        {
            this.OpenDraft(null, sNewDocDescription);
        }
        public void OpenDraft(string sNewDocNum, string sNewDocDescription, bool bDocEntry)
        {
            this.OpenDraft(sNewDocNum, sNewDocDescription, null, bDocEntry);
        }
        /// <summary>
        /// Öffnet die Entwurfsbelege und kann dabei selektieren (für die Übersicht der eingefügten Objekte) zu den verschiedenen 
        /// Veräuf/Einkaufsblätter über Zahlungsvorschläge und Erstellung die Selektion durchzuführen!!
        /// </summary>
        /// <param name="sNewDocNum">welche von den bereit vorhandenen "radioButton" gedrückt werden soll (siehe <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.CheckBox.GroupWith">RadioButton</see>, optional</param>
        /// <param name="sNewDocDescription">welche "description" vom Objekt (Auftrag, Rechnung usw.) in der Entwurfsbeleg-View selektiert werden soll</param>
        /// <param name="CardCode">gibt den CardCode/Kundennummer an, damit sich auch alle anderen Dokumente öffnen, die die selben DocEntry/DocNum haben (wird dann zusätzlich abgeglichen)</param>
        public void OpenDraft(string sNewDocNum, string sNewDocDescription, string CardCode)
        {
            this.OpenDraft(sNewDocNum, sNewDocDescription, CardCode, false);
        }
        public void OpenDraft(string sNewDocNum, string sNewDocDescription, string CardCode, bool bDocEntry)
        {
            //Menu-ID für Entwurfsbelege
            m_evbetixApplication.ActivateMenuItem("2061");

            //Holt die Form-ID des letzten -angeordneten- Forms
            SAPbouiCOM.Form oForm2 = m_evbetixApplication.Forms.Item(GetLastOpenedSystemForm());

            //Form-Redraw abwarten, damit auch alles initialisiert wird!
            oForm2.Freeze(true);

            //Ersteller setzen wenn möglich
            SAPbouiCOM.ComboBox oCombo = (SAPbouiCOM.ComboBox)oForm2.Items.Item("8").Specific;

            for (int i = 0; i < oCombo.ValidValues.Count; i++)
            {
                // Every combo entry whose description equals the current user name gets selected,
                // so the last match wins.
                if (oCombo.ValidValues.Item(i).Description.Trim() == m_evbetixApplication.Company.UserName.ToString())
                {
                    oCombo.Select(i, SAPbouiCOM.BoSearchKey.psk_Index);
                }
            }

            int iRadioButton = 0;

            //mit Switch/Case verschiedene Objekte auswählen, je nachdem was selektiert werden soll.
            switch (sNewDocDescription)
            {
                case "VK - Angebot":
                    iRadioButton = 1;
                    break;
                case "VK - Kundenauftrag":
                    iRadioButton = 2;
                    break;
                case "VK - Lieferung":
                    iRadioButton = 3;
                    break;
                case "VK - Retouren":
                    iRadioButton = 4;
                    break;
                case "VK - Ausgangsrechnung":
                    iRadioButton = 6;
                    break;
                case "VK - Gutschrift":
                    iRadioButton = 7;
                    break;
                case "VK - Vorausrechnung":
                    // Down payment documents use the same radio index as the regular invoice: 6
                    // for sales and 5 for purchasing.
                    iRadioButton = 6;
                    break;
                case "EK - Bestellung":
                    iRadioButton = 1;
                    break;
                case "EK - Wareneingang":
                    iRadioButton = 2;
                    break;
                case "EK - Retouren":
                    iRadioButton = 3;
                    break;
                case "EK - Eingangsrechnung":
                    iRadioButton = 5;
                    break;
                case "EK - Gutschrift":
                    iRadioButton = 6;
                    break;
                case "EK - Vorausrechnung":
                    iRadioButton = 5;
                    break;
            }

            SAPbouiCOM.CheckBox oCheck;
            //Wenn VerkaufsMenü, dann Item5 checked und Item6 unchecked, ansonsten Item5 unchecked und Item6 checked
            if (sNewDocDescription.StartsWith("VK"))
            {
                oCheck = (SAPbouiCOM.CheckBox)oForm2.Items.Item("5").Specific;
                oCheck.Checked = true;
                oCheck = (SAPbouiCOM.CheckBox)oForm2.Items.Item("6").Specific;
                oCheck.Checked = false;

                SAPbouiCOM.Matrix oMatrix = (SAPbouiCOM.Matrix)oForm2.Items.Item("3").Specific;
                // The sales matrix "3" has seven document rows and the purchasing matrix "4" has
                // six. The checkbox column is "2".
                for (int i = 1; i <= 7; i++)
                {
                    oCheck = (SAPbouiCOM.CheckBox)oMatrix.Columns.Item("2").Cells.Item(i).Specific;
                    if (i == iRadioButton)
                    {
                        oCheck.Checked = true;
                    }
                    else
                    {
                        oCheck.Checked = false;
                    }
                }
            }
            else
            {
                oCheck = (SAPbouiCOM.CheckBox)oForm2.Items.Item("5").Specific;
                oCheck.Checked = false;
                oCheck = (SAPbouiCOM.CheckBox)oForm2.Items.Item("6").Specific;
                oCheck.Checked = true;

                SAPbouiCOM.Matrix oMatrix = (SAPbouiCOM.Matrix)oForm2.Items.Item("4").Specific;
                for (int i = 1; i <= 6; i++)
                {
                    oCheck = (SAPbouiCOM.CheckBox)oMatrix.Columns.Item("2").Cells.Item(i).Specific;
                    if (i == iRadioButton)
                    {
                        oCheck.Checked = true;
                    }
                    else
                    {
                        oCheck.Checked = false;
                    }
                }
            }

            //befehl ausführen (OK) = Matrix-Inhalt laden
            oForm2.Items.Item("1").Click();

            //Falls eine neue Num erstellt wurde dann die Zeile mit DocNum/CardCode anklicken
            SAPbouiCOM.Form oForm3 = m_evbetixApplication.Forms.Item(this.GetLastOpenedSystemForm());

            oForm2.Freeze(false);
            oForm2.Update();

            if (sNewDocNum != null)
            {
                SAPbouiCOM.Matrix oMatrix = ((SAPbouiCOM.Matrix)(oForm3.Items.Item("3").Specific));

                int iRow = 0;
                for (int II = 1; II <= oMatrix.RowCount; II++)
                {

                    //Spalte 1 bei bDocEntry, ansonsten Spalte 3
                    SAPbouiCOM.EditText txtBoxNum = (SAPbouiCOM.EditText)oMatrix.Columns.Item(bDocEntry ? "1" : "3").Cells.Item(II).Specific;
                    //Item 8 ist CardCode
                    SAPbouiCOM.EditText txtBoxCard = (SAPbouiCOM.EditText)oMatrix.Columns.Item("8").Cells.Item(II).Specific;

                    // This searches by DocEntry in column "1" when bDocEntry is set, and by
                    // document number in column "3" otherwise. A null CardCode accepts any
                    // business partner.
                    if (txtBoxNum.String == sNewDocNum)
                    {
                        //Wenn CardCode heißt ignorieren....
                        if (txtBoxCard.String == CardCode || CardCode == null)
                        {
                            // When several rows match, the last one is chosen.
                            iRow = II;
                        }
                    }
                }

                // If no row matched, iRow stays 0 and no row is opened.
                if (iRow > 0)
                {
                    oMatrix.Columns.Item("3").Cells.Item(iRow).Click();
                    oForm3.Items.Item("1").Click();
                    oForm3.Items.Item("2").Click();
                }
            }

            return;
        }

        /// <summary>
        /// Hiermit wird die aktuelle Periode ermittelt, es wird das Kalenderjahr zurückgegeben
        /// </summary>
        /// <returns>Kalenderjahr als String zurück! verwendet dabei den Indikator der Periode!!</returns>
        public string GetCurrentPeriod()
        {
            string sResp = "";

            try
            {
                string sFinan = "";

                SAPbouiCOM.Form oForm = m_evbetixApplication.Forms.Item(GetMenuFormUID());
                SAPbouiCOM.StaticText oStatic = (SAPbouiCOM.StaticText)(oForm.Items.Item("8").Specific);
                sFinan = oStatic.Caption;
                //Holt sich die Finanz-Periode auf der HomeSeite von SAP
                int P1 = sFinan.LastIndexOf('[') + 1;
                int P2 = sFinan.LastIndexOf(']');

                int P3 = P2 - P1;
                sFinan = sFinan.Substring(P1, P3);

                //Fragt den Indikator ab; aus SAP wird der Name ausgelesen, z.B. ist in der Datenbank beim Indikator 20 steht der NAme für Periode 2020 = 20; die Finanz-Periode auf der Home-Seite ist ebenso 2020 = 20
                //es kommt immer drauf an wie man den Kalender veräandert hat usw. so Spaß macht das Testen, wenn der Indikator was andres hat
                object result = evbetixMain.evbetixDI.EVBETIXExecuteCommandSingleValue(string.Format("SELECT [Indicator] FROM dbo.[OFPR] WHERE [Name] = '{0}'", sFinan.Replace("'", "''")));
                if (result != null && !String.IsNullOrEmpty(result.ToString()))
                {
                    sResp = result.ToString();
                }
            }
            catch
            {
            }
            return sResp;
        }

        /// <summary>
        /// gibt zurück ob eine Zeile gefunden wurde, wenn die Zeile nicht gefunden wurde wird diese angelegt....
        /// dann ist der RETURN auch false !!!!!
        /// </summary>
        /// <param name="Form"></param>
        /// <param name="strCode"></param>
        /// <param name="TableName"></param>
        /// <returns>bool, wenn der geöffnete Datensatz ein neuer ist (existiert in der DATENBANKoder nicht) ist der Wert true, ansonsten  false</returns>
        public bool GetFormEntry(ref SAPbouiCOM.Form Form, string Code, string TableName)
        {
            // Closing brackets in the table name are doubled and quotes in the code are escaped. A
            // null value is searched as an empty string.
            System.Data.DataTable result = evbetixMain.evbetixDI.EVBETIXExecuteCommandDataTable(string.Format("SELECT * FROM dbo.[{0}] WHERE [Code] ='{1}'", (TableName ?? string.Empty).Replace("]", "]]"), (Code ?? string.Empty).Replace("'", "''")));
            if (result.Rows.Count > 0)
            {
                Form.Mode = SAPbouiCOM.BoFormMode.fm_FIND_MODE;
                SAPbouiCOM.EditText oText = (SAPbouiCOM.EditText)Form.Items.Item("code").Specific;
                oText.Value = Code;
                Form.Items.Item("1").Click();
                // An existing record is loaded through find mode with the code set and button "1"
                // clicked. The return value is false.
                return false;
            }
            else
            {
                // For a new record, code and name are both filled with Code and saved with "1".
                // The record is then searched again in find mode so the form shows the saved data.
                Form.Mode = SAPbouiCOM.BoFormMode.fm_ADD_MODE;

                SAPbouiCOM.EditText oText = (SAPbouiCOM.EditText)Form.Items.Item("code").Specific;
                oText.Value = Code;

                oText = (SAPbouiCOM.EditText)Form.Items.Item("name").Specific;
                oText.Value = Code;

                Form.Items.Item("1").Click();
                Form.Mode = SAPbouiCOM.BoFormMode.fm_FIND_MODE;

                oText = (SAPbouiCOM.EditText)Form.Items.Item("code").Specific;
                oText.Value = Code;
                Form.Items.Item("1").Click();


                return true;
            }
        }

        /// <summary>
        /// gibt zurück ob eine Zeile gefunden wurde, wenn die Zeile nicht gefunden wurde wird diese angelegt....
        /// dann ist der RETURN auch false !!!!!
        /// </summary>
        /// <param name="Form"></param>
        /// <param name="strCode"></param>
        /// <param name="strCode"></param>
        /// <param name="TableName"></param>
        /// <returns>bool, wenn der geöffnete Datensatz ein neuer ist (existiert in der DATENBANKoder nicht) ist der Wert true, ansonsten  false</returns>
        public bool GetFormEntry(ref SAPbouiCOM.Form Form, string Code, string Name, string TableName)
        {
            System.Data.DataTable result = evbetixMain.evbetixDI.EVBETIXExecuteCommandDataTable(string.Format("SELECT * FROM [{0}] WHERE Code ='{1}'", (TableName ?? string.Empty).Replace("]", "]]"), (Code ?? string.Empty).Replace("'", "''")));
            if (result.Rows.Count > 0)
            {
                Form.Mode = SAPbouiCOM.BoFormMode.fm_FIND_MODE;
                SAPbouiCOM.EditText oText = (SAPbouiCOM.EditText)Form.Items.Item("code").Specific;
                oText.Value = Code;
                Form.Items.Item("1").Click();
                return false;
            }
            else
            {
                Form.Mode = SAPbouiCOM.BoFormMode.fm_ADD_MODE;
                SAPbouiCOM.EditText oText = (SAPbouiCOM.EditText)Form.Items.Item("code").Specific;
                oText.Value = Code;
                oText = (SAPbouiCOM.EditText)Form.Items.Item("name").Specific;
                oText.Value = Name;
                Form.Items.Item("1").Click();
                Form.Mode = SAPbouiCOM.BoFormMode.fm_FIND_MODE;
                oText = (SAPbouiCOM.EditText)Form.Items.Item("code").Specific;
                oText.Value = Code;
                Form.Items.Item("1").Click();
                return true;
            }
        }

        /// <summary>
        /// gibt zurück ob eine Zeile gefunden wurde, wenn die Zeile nicht gefunden wurde wird diese angelegt....
        /// dann ist der RETURN auch false !!!!!
        /// </summary>
        /// <param name="Form"></param>
        /// <param name="Textbox"></param>
        /// <param name="Code"></param>
        /// <returns>bool, wenn der geöffnete Datensatz ein neuer ist (existiert in der DATENBANKoder nicht) ist der Wert true, ansonsten  false</returns>
        public bool GetFormEntry(ref SAPbouiCOM.Form Form, ref SAPbouiCOM.EditText Textbox, string Code)
        {
            //datenzeiger, wo der Wert in der Datenbank steht
            string TableName = Textbox.DataBind.TableName;
            string Alias = Textbox.DataBind.Alias;
            // The alias comes unescaped from the DataBind of the bound text box and is inserted as
            // a column name.
            System.Data.DataTable result = evbetixMain.evbetixDI.EVBETIXExecuteCommandDataTable(string.Format("SELECT * FROM [{0}] WHERE {1} ='{2}'", (TableName ?? string.Empty).Replace("]", "]]"), Alias, (Code ?? string.Empty).Replace("'", "''")));
            if (result.Rows.Count > 0)
            {
                Form.Mode = SAPbouiCOM.BoFormMode.fm_FIND_MODE;
                Textbox.Value = Code;
                Form.Items.Item("1").Click();
                return false;
            }
            else
            {
                Form.Mode = SAPbouiCOM.BoFormMode.fm_ADD_MODE;
                Textbox.Value = Code;
                SAPbouiCOM.EditText oText = (SAPbouiCOM.EditText)Form.Items.Item("code").Specific;
                oText.Value = Code;
                oText = (SAPbouiCOM.EditText)Form.Items.Item("name").Specific;
                oText.Value = Code;
                Form.Items.Item("1").Click();
                Form.Mode = SAPbouiCOM.BoFormMode.fm_FIND_MODE;
                Textbox.Value = Code;
                Form.Items.Item("1").Click();
                return true;
            }
        }

        /// <summary>
        /// gibt zurück ob eine Zeile gefunden wurde, wenn die Zeile nicht gefunden wurde wird diese angelegt....
        /// dann ist der RETURN auch false !!!!!
        /// </summary>
        /// <param name="Form"></param>
        /// <param name="Textbox"></param>
        /// <param name="Code"></param>
        /// <param name="Name"></param>
        /// <param name="NextNumber"></param>
        /// <returns>bool, wenn der geöffnete Datensatz ein neuer ist (existiert in der DATENBANKoder nicht) ist der Wert true, ansonsten  false</returns>
        public bool GetFormEntry(ref SAPbouiCOM.Form Form, ref SAPbouiCOM.EditText Textbox, string Code, string Name, string NextNumber)
        {
            //datenzeiger, wo der Wert in der Datenbank steht
            string TableName = Textbox.DataBind.TableName;
            string Alias = Textbox.DataBind.Alias;
            System.Data.DataTable result = evbetixMain.evbetixDI.EVBETIXExecuteCommandDataTable(string.Format("SELECT * FROM [{0}] WHERE {1} ='{2}'", (TableName ?? string.Empty).Replace("]", "]]"), Alias, (Code ?? string.Empty).Replace("'", "''")));
            if (result.Rows.Count > 0)
            {
                Form.Mode = SAPbouiCOM.BoFormMode.fm_FIND_MODE;
                Textbox.Value = Code;
                Form.Items.Item("1").Click();
                return false;
            }
            else
            {
                Form.Mode = SAPbouiCOM.BoFormMode.fm_ADD_MODE;
                Textbox.Value = Code;
                SAPbouiCOM.EditText oText = (SAPbouiCOM.EditText)Form.Items.Item("code").Specific;
                // In add mode the code field receives NextNumber, while the bound text box
                // receives Code. The later search uses Code through the text box.
                oText.Value = NextNumber;
                oText = (SAPbouiCOM.EditText)Form.Items.Item("name").Specific;
                oText.Value = Name;
                Form.Items.Item("1").Click();
                Form.Mode = SAPbouiCOM.BoFormMode.fm_FIND_MODE;
                Textbox.Value = Code;
                Form.Items.Item("1").Click();
                return true;
            }
        }

        /// <summary>
        /// OpenDefaultForm zum Öffnen von Standard Formularen
        /// </summary>
        /// <param name="ObjectName">der Names des Objects</param>
        /// <returns>bool, wenn das Standard-Form geöffnet wurde ist der Wert true, ansonsten  false</returns>
        public bool OpenDefaultForm(string ObjectName)
        {
            // The submenus of "47616" are searched first, then those of "51200". The first entry
            // whose text matches ObjectName exactly is activated.
            SAPbouiCOM.MenuItem oMenu = m_evbetixApplication.Menus.Item("47616");
            int Anz = oMenu.SubMenus.Count;

            for (int i = 0; i < Anz; i++)
            {
                string MenuString = oMenu.SubMenus.Item(i).String;

                try
                {
                    // Split with a character array separates at every space and at every '-'. Only
                    // the first word is compared, so ObjectName must not contain a space or a
                    // hyphen.
                    MenuString = MenuString.Split(" - ".ToCharArray())[0];
                }
                catch
                { }

                if (MenuString.Equals(ObjectName))
                {
                    string MenuLink = oMenu.SubMenus.Item(i).UID;
                    m_evbetixApplication.ActivateMenuItem(MenuLink);
                    return true;
                }
            }

            oMenu = m_evbetixApplication.Menus.Item("51200");
            Anz = oMenu.SubMenus.Count;

            for (int i = 0; i < Anz; i++)
            {
                string MenuString = oMenu.SubMenus.Item(i).String;

                try
                {
                    MenuString = MenuString.Split(" - ".ToCharArray())[0];
                }
                catch
                { }

                if (MenuString.Equals(ObjectName))
                {
                    string MenuLink = oMenu.SubMenus.Item(i).UID;
                    m_evbetixApplication.ActivateMenuItem(MenuLink);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fügt eine neue Zeile in die angegebene MATRIX
        /// </summary>
        /// <param name="oForm">das SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see>-Objekt</param>
        /// <param name="MatrixUID">der Matrix-UID-Bezeichner, wo die Column den richtigen DatenBind-Tabellenwert hat</param>
        public void InsertMatrixRow(ref SAPbouiCOM.Form oForm, string MatrixUID)
        {
            this.InsertMatrixRow(ref oForm, MatrixUID, false);
        }

        /// <summary>
        /// Fügt eine neue Zeile in die angegebene MATRIX
        /// </summary>
        /// <param name="oForm">das SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see>-Objekt</param>
        /// <param name="MatrixUID">der Matrix-UID-Bezeichner, wo die Column den richtigen DatenBind-Tabellenwert hat</param>
        /// <param name="AtEnd">gibt an, ob die neue Zeile am Ende angefügt werden soll (bei true), ansonsten (false) wird die bereits vorhandene Zeile unterhalb kopiert</param>
        public void InsertMatrixRow(ref SAPbouiCOM.Form oForm, string MatrixUID, bool AtEnd)
        {
            //Formular in den Update-Modus setzen, da Daten verändert werden
            if (oForm.Mode == SAPbouiCOM.BoFormMode.fm_OK_MODE)
            {
                oForm.Mode = SAPbouiCOM.BoFormMode.fm_UPDATE_MODE;
            }

            SAPbouiCOM.Matrix oMatrix = (SAPbouiCOM.Matrix)oForm.Items.Item(MatrixUID).Specific;

            //Tabelle der ersten Spalte holen, um DBDatasource zu holen
            string sDataBindTable = oMatrix.Columns.Item(1).DataBind.TableName;

            SAPbouiCOM.DBDataSource oDBD = (SAPbouiCOM.DBDataSource)oForm.DataSources.DBDataSources.Item(sDataBindTable);

            // The matrix is flushed first so that unsaved edits in the grid are written to the
            // data source. Without this, LoadFromDataSourceEx below would overwrite them with the
            // stale data.
            oMatrix.FlushToDataSource();

            int Row = 0;
            //Zeile aktuell oder ENDE
            if (AtEnd == false)
            {
                try
                {
                    // Without a selection GetNextSelectedRow returns -1, and the row is then
                    // appended at the end.
                    Row = oMatrix.GetNextSelectedRow(0, SAPbouiCOM.BoOrderType.ot_RowOrder) - 0;
                }
                catch
                {
                }
            }


            if (Row > 0)
            {
                // The selected matrix row is 1-based, so Row - 1 inserts the new record at the
                // selected row's position, pushing the selected record down by one.
                oDBD.InsertRecord(Row - 1);
            }
            else
            {
                oDBD.InsertRecord(oDBD.Size);
            }

            // This must point at the same record just inserted. With a selection it is Row - 1;
            // otherwise it is the last record, because Size has already grown by one.
            int iNewRow = Row > 0 ? Row - 1 : oDBD.Size - 1;

            for (int i = 0; i < oDBD.Fields.Count; i++)
            {
                oDBD.SetValue(i, iNewRow, "");
            }

            oMatrix.LoadFromDataSourceEx(false);
        }
        /// <summary>
        /// Fügt eine neue Zeile in die angegebene MATRIX
        /// </summary>
        /// <param name="oForm">das SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see>-Objekt</param>
        /// <param name="MatrixUID">der Matrix-UID-Bezeichner, wo die Column den richtigen DatenBind-Tabellenwert hat</param>
        /// <param name="AtEnd">gibt an, ob die neue Zeile am Ende angefügt werden soll (bei true), ansonsten (false) wird die bereits vorhandene Zeile unterhalb kopiert</param>
        /// <param name="lDefault">Liste mit Spaltenwerten, um die Spalte mit Default-Wert zu initialisieren!!!</param>
        public void InsertMatrixRow(ref SAPbouiCOM.Form oForm, string MatrixUID, bool AtEnd, Dictionary<string, string> lDefault)
        {
            //Formular in den Update-Modus setzen, da Daten verändert werden
            if (oForm.Mode == SAPbouiCOM.BoFormMode.fm_OK_MODE)
            {
                oForm.Mode = SAPbouiCOM.BoFormMode.fm_UPDATE_MODE;
            }

            SAPbouiCOM.Matrix oMatrix = (SAPbouiCOM.Matrix)oForm.Items.Item(MatrixUID).Specific;

            //Tabelle der ersten Spalte holen, um DBDatasource zu holen
            string sDataBindTable = oMatrix.Columns.Item(1).DataBind.TableName;

            SAPbouiCOM.DBDataSource oDBD = (SAPbouiCOM.DBDataSource)oForm.DataSources.DBDataSources.Item(sDataBindTable);

            oMatrix.FlushToDataSource();

            int Row = 0;
            //Zeile aktuell oder ENDE
            if (AtEnd == false)
            {
                try
                {
                    Row = oMatrix.GetNextSelectedRow(0, SAPbouiCOM.BoOrderType.ot_RowOrder) - 0;
                }
                catch
                {
                }
            }


            if (Row > 0)
            {
                oDBD.InsertRecord(Row - 1);
            }
            else
            {
                oDBD.InsertRecord(oDBD.Size);
            }

            int iNewRow = Row > 0 ? Row - 1 : oDBD.Size - 1;

            //Wenn Default Werte mit übergeben werden dann die Matrix-Spalten entsprechend initialisieren
            for (int i = 0; i < oDBD.Fields.Count; i++)
            {
                if (lDefault != null)
                {
                    if (lDefault.ContainsKey(oDBD.Fields.Item(i).Name))
                    {
                        oDBD.SetValue(i, iNewRow, lDefault[oDBD.Fields.Item(i).Name]);
                    }
                    else
                    {
                        oDBD.SetValue(i, iNewRow, "");
                    }
                }
                else
                {
                    oDBD.SetValue(i, iNewRow, "");
                }
            }

            oMatrix.LoadFromDataSourceEx(false);
        }
        /// <summary>
        /// Kopiert eine Zeile in der Matrix.
        /// </summary>
        /// <param name="oForm">das SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see>-Objekt</param>
        /// <param name="MatrixUID">der Matrix-UID-Bezeichner, wo die Column den richtigen DatenBind-Tabellenwert hat</param>
        public void DuplicateMatrixRow(ref SAPbouiCOM.Form oForm, string MatrixUID)
        {
            this.DuplicateMatrixRow(ref oForm, MatrixUID, false);
        }

        /// <summary>
        /// Kopiert eine Zeile in der Matrix.
        /// </summary>
        /// <param name="oForm">das SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see>-Objekt</param>
        /// <param name="MatrixUID">der Matrix-UID-Bezeichner, wo die Column den richtigen DatenBind-Tabellenwert hat</param>
        /// <param name="AtEnd">gibt an, ob die neue Zeile am Ende angefügt werden soll (bei true), ansonsten (false) wird die bereits vorhandene Zeile unterhalb kopiert</param>
        public void DuplicateMatrixRow(ref SAPbouiCOM.Form oForm, string MatrixUID, bool AtEnd)
        {
            SAPbouiCOM.Matrix oMatrix = (SAPbouiCOM.Matrix)oForm.Items.Item(MatrixUID).Specific;

            //Tabelle der ersten Spalte holen, um DBDatasource zu holen
            string sDataBindTable = oMatrix.Columns.Item(1).DataBind.TableName;

            SAPbouiCOM.DBDataSource oDBD = (SAPbouiCOM.DBDataSource)oForm.DataSources.DBDataSources.Item(sDataBindTable);

            int Row = oMatrix.GetNextSelectedRow(0, SAPbouiCOM.BoOrderType.ot_RowOrder) - 0;

            //Damit nur dann kopiert wird wenn auch etwas selektiert wird
            if (Row > 0)
            {
                //Formular in den Update-Modus setzen, da Daten verändert werden
                if (oForm.Mode == SAPbouiCOM.BoFormMode.fm_OK_MODE)
                {
                    oForm.Mode = SAPbouiCOM.BoFormMode.fm_UPDATE_MODE;
                }

                //Matrix in iNitialize-Format
                oMatrix.FlushToDataSource();

                // Always true here, because the enclosing block already checked Row > 0.
                if (Row > 0)
                {
                    if (AtEnd == false)
                    {
                        //Datensatz einfach unter der eigenen Zeile kopieren!
                        oDBD.InsertRecord(Row);

                        //Wert kopieren
                        for (int i = 0; i < oDBD.Fields.Count; i++)
                        {
                            // Only user fields (prefix "U_") are copied. System fields such as key
                            // and line number keep the values the new record got on insert.
                            if (oDBD.Fields.Item(i).Name.StartsWith("U_"))
                            {
                                oDBD.SetValue(i, Row, oDBD.GetValue(i, Row - 1));
                            }
                        }
                    }
                    else
                    {
                        //Datensatz am Ende anfügen
                        oDBD.InsertRecord(oDBD.Size);

                        //Wert kopieren
                        for (int i = 0; i < oDBD.Fields.Count; i++)
                        {
                            if (oDBD.Fields.Item(i).Name.StartsWith("U_"))
                            {
                                oDBD.SetValue(i, oDBD.Size - 1, oDBD.GetValue(i, Row - 1));
                            }
                        }
                    }

                }
                else
                {
                    //Datensatz am Ende anfügen
                    oDBD.InsertRecord(oDBD.Size);

                    for (int i = 0; i < oDBD.Fields.Count; i++)
                    {
                        if (oDBD.Fields.Item(i).Name.StartsWith("U_"))
                        {
                            // This branch cannot run, because the outer if already requires Row >
                            // 0.
                            oDBD.SetValue(i, oDBD.Size - 1, oDBD.GetValue(i, Row - 1));
                        }
                    }
                }

                oMatrix.LoadFromDataSourceEx(false);

            }


        }

        /// <summary>
        /// Entfernt eine oder mehrere selektierten Zeilen einer SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Matrix">Matrix</see>. 
        /// Executed einen UPDATE-<see cref="SAPbobsCOM"/>.<see cref="SAPbobsCOM.BoObjectTypes"/> Befehl im Framework, des zurzeit laufenden Formulars (oForm)
        /// </summary>
        /// <param name="oForm">das SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see>-Objekt</param>
        /// <param name="MatrixUID">der Matrix-UID-Bezeichner, wo die Column den richtigen DatenBind-Tabellenwert hat</param>
        public void RemoveMatrixRow(ref SAPbouiCOM.Form oForm, string MatrixUID)
        {
            //Matrix-Holen
            SAPbouiCOM.Matrix oMatrix = (SAPbouiCOM.Matrix)oForm.Items.Item(MatrixUID).Specific;

            //Tabelle der ersten Spalte holen, um DBDatasource zu holen
            string sDataBindTable = oMatrix.Columns.Item(1).DataBind.TableName;

            SAPbouiCOM.DBDataSource oDBD = (SAPbouiCOM.DBDataSource)oForm.DataSources.DBDataSources.Item(sDataBindTable);

            //Holt sämtliche selektierten Zeilen
            oMatrix.FlushToDataSource();
            List<int> lIDs = new List<int>();

            //Erste Zeile selektieren - GetNextSelectedRow
            int selRow = oMatrix.GetNextSelectedRow(0, SAPbouiCOM.BoOrderType.ot_RowOrder) - 0;

            //solange Zeilen selektiert sind
            while (selRow > 0)
            {
                //hier mehrere Zeilen zu löschen "zwischenspeichern"
                lIDs.Add(selRow - 1);

                //Nächste Zeile selektieren
                selRow = oMatrix.GetNextSelectedRow(selRow, SAPbouiCOM.BoOrderType.ot_RowOrder) - 0;
            }

            int[] Indizes = lIDs.ToArray();

            // Records are removed from the highest index down. Removing from the bottom keeps the
            // lower indices in lIDs valid; going in ascending order would shift every later index
            // by one after each removal.
            for (int i = Indizes.Length - 1; i >= 0; i--)
            {
                //Formular in den Update-Modus setzen, da Daten verändert werden
                if (oForm.Mode == SAPbouiCOM.BoFormMode.fm_OK_MODE)
                {
                    oForm.Mode = SAPbouiCOM.BoFormMode.fm_UPDATE_MODE;
                }
                //Datensatz löschen
                try
                {
                    oDBD.RemoveRecord(Indizes[i]);
                }
                catch { }
            }

            oMatrix.LoadFromDataSourceEx(false);
        }

        /// <summary>
        /// Fügt eine neue Zeile in die angegebene Datasource ein. Da man nicht genau weiß ob Alias oder TML-Tabelle dann die Standard-Datendasource aus der Form
        /// </summary>
        /// <param name="oForm">das SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see>-Objekt</param>
        /// <param name="DS">das bereits vorhandene SAP-DB-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.DBDataSource">DBDataSource</see>-Objekt</param>
        /// <param name="atPosition">die Position an der die neue Zeile angehängt werden soll</param>
        public void InsertDataSourceRow(ref SAPbouiCOM.Form oForm, ref SAPbouiCOM.DBDataSource oDS, int atPosition)
        {
            //Formular in den Update-Modus setzen, da Daten verändert werden
            if (oForm.Mode == SAPbouiCOM.BoFormMode.fm_OK_MODE)
            {
                oForm.Mode = SAPbouiCOM.BoFormMode.fm_UPDATE_MODE;
            }

            // The value -1 means append at the end.
            if (atPosition == -1)
            {
                // With a position of -1, the new record goes after the last one.
                atPosition = oDS.Size;
            }

            oDS.InsertRecord(atPosition);
            for (int i = 0; i < oDS.Fields.Count; i++)
            {
                oDS.SetValue(i, atPosition, "");
            }
        }

        /// <summary>
        /// Fügt eine neue Zeile in die angegebene Datasource ein. Da man nicht genau weiß ob Alias oder TML-Tabelle dann die Standard-Datendasource aus der Form
        /// </summary>
        /// <param name="oForm">das SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see>-Objekt</param>
        /// <param name="DSName">der Datasource-Name (DBDataSource) des SAP-Formulars</param>
        /// <param name="atPosition">die Position an der die neue Zeile angehängt werden soll</param>
        public void InsertDataSourceRow(ref SAPbouiCOM.Form oForm, string DSName, int atPosition)
        {
            //Formular in den Update-Modus setzen, da Daten verändert werden
            if (oForm.Mode == SAPbouiCOM.BoFormMode.fm_OK_MODE)
            {
                oForm.Mode = SAPbouiCOM.BoFormMode.fm_UPDATE_MODE;
            }

            SAPbouiCOM.DBDataSource oDS = (SAPbouiCOM.DBDataSource)oForm.DataSources.DBDataSources.Item(DSName);

            this.InsertDataSourceRow(ref oForm, ref oDS, atPosition);
        }

        /// <summary>
        /// Kopiert eine Zeile in der Datasource und fügt diese an das Ende an. Da man nicht genau weiß ob Alias oder TML-Tabelle dann die Standard-Datendasource aus der Form
        /// </summary>
        /// <param name="oForm">das SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see>-Objekt</param>
        /// <param name="oDS">das bereits vorhandene SAP-DB-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.DBDataSource">DBDataSource</see>-Objekt</param>
        /// <param name="iRow">die zu kopierende Zeile der Tabelle</param>
        /// <param name="atPosition">die neue Position der Tabelle, ist angegeben wird direkt darüber bzw darunter eingefügt</param>
        public void DuplicateDataSourceRow(ref SAPbouiCOM.Form oForm, ref SAPbouiCOM.DBDataSource oDS, int iRow, int atPosition)
        {
            //Formular in den Update-Modus setzen, da Daten verändert werden
            if (oForm.Mode == SAPbouiCOM.BoFormMode.fm_OK_MODE)
            {
                oForm.Mode = SAPbouiCOM.BoFormMode.fm_UPDATE_MODE;
            }

            if (atPosition == -1)
            {
                atPosition = oDS.Size;
            }

            // With iRow below 0, nothing is copied. The form may still have been switched to
            // update mode.
            if (iRow > -1)
            {
                //Formular in den Update-Modus setzen, da Daten verändert werden
                if (oForm.Mode == SAPbouiCOM.BoFormMode.fm_OK_MODE)
                {
                    oForm.Mode = SAPbouiCOM.BoFormMode.fm_UPDATE_MODE;
                }

                //Datensatz an der gewünschten Position einfügen
                oDS.InsertRecord(atPosition);

                //Wert kopieren
                for (int i = 0; i < oDS.Fields.Count; i++)
                {
                    if (oDS.Fields.Item(i).Name.StartsWith("U_"))
                    {
                        oDS.SetValue(i, atPosition, oDS.GetValue(i, iRow));
                    }
                }
            }
        }

        /// <summary>
        /// Kopiert eine Zeile in der Datasource und fügt diese an das Ende an. Da man nicht genau weiß ob Alias oder TML-Tabelle dann die Standard-Datendasource aus der Form
        /// </summary>
        /// <param name="oForm">das SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see>-Objekt</param>
        /// <param name="DSName">der Datasource-Name (DBDataSource) des SAP-Formulars</param>
        /// <param name="iRow">die zu kopierende Zeile der Tabelle</param>
        /// <param name="atPosition">die neue Position der Tabelle, ist angegeben wird direkt darüber bzw darunter eingefügt</param>
        public void DuplicateDataSourceRow(ref SAPbouiCOM.Form oForm, string DSName, int iRow, int atPosition)
        {
            //Formular in den Update-Modus setzen, da Daten verändert werden
            if (oForm.Mode == SAPbouiCOM.BoFormMode.fm_OK_MODE)
            {
                oForm.Mode = SAPbouiCOM.BoFormMode.fm_UPDATE_MODE;
            }

            SAPbouiCOM.DBDataSource oDS = (SAPbouiCOM.DBDataSource)oForm.DataSources.DBDataSources.Item(DSName);

            this.DuplicateDataSourceRow(ref oForm, ref oDS, iRow, atPosition);
        }

        /// <summary>
        /// Entfernt eine bestehende Zeile in der Datasource. Da man nicht genau weiß ob Alias oder TML-Tabelle dann die Standard-Datendasource aus der Form
        /// </summary>
        /// <param name="oForm">das SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see>-Objekt</param>
        /// <param name="oDS">das bereits vorhandene SAP-DB-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.DBDataSource">DBDataSource</see>-Objekt</param>
        /// <param name="iRow">die zu entfernende Zeile der Datasource</param>
        public void RemoveDataSourceRow(ref SAPbouiCOM.Form oForm, ref SAPbouiCOM.DBDataSource oDS, int iRow)
        {
            //Formular in den Update-Modus setzen, da Daten verändert werden
            if (oForm.Mode == SAPbouiCOM.BoFormMode.fm_OK_MODE)
            {
                oForm.Mode = SAPbouiCOM.BoFormMode.fm_UPDATE_MODE;
            }

            try
            {
                // An invalid row index is ignored silently.
                oDS.RemoveRecord(iRow);
            }
            catch
            { }
        }

        /// <summary>
        /// Entfernt eine bestehende Zeile in der Datasource. Da man nicht genau weiß ob Alias oder TML-Tabelle dann die Standard-Datendasource aus der Form
        /// </summary>
        /// <param name="oForm">das SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see>-Objekt</param>
        /// <param name="DSName">der Datasource-Name (DBDataSource) des SAP-Formulars</param>
        /// <param name="iRow">die zu entfernende Zeile der Datasource</param>
        public void RemoveDataSourceRow(ref SAPbouiCOM.Form oForm, string DSName, int iRow)
        {
            SAPbouiCOM.DBDataSource oDS = (SAPbouiCOM.DBDataSource)oForm.DataSources.DBDataSources.Item(DSName);

            this.RemoveDataSourceRow(ref oForm, ref oDS, iRow);
        }

        /// <summary>
        /// Öffnet einen Editor um Werte in der Matrix oder Tabelle zu bearbeiten.
        /// </summary>
        /// <param name="FormUID">UID-Bezeichner der SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form">Form</see></param>
        /// <param name="MatrixUID">UID-Bezeichner der letzten angeklickten SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Matrix">Matrix</see>-Item</param>
        /// <param name="ColUID">UID-Bezeichner der letzten angeklickten Column</param>
        /// <param name="RowNum">Zeile/Row der SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Matrix">Matrix</see></param>
        public void OpenEditor(string FormUID, string MatrixUID, string ColUID, int RowNum)
        {
            //InputParams holen....
            SAPbouiCOM.Form oForm = m_evbetixApplication.Forms.Item(FormUID);
            SAPbouiCOM.Item oItem;
            oItem = oForm.Items.Item(MatrixUID);

            if (oItem.Enabled)
            {
                if (oItem.Type == SAPbouiCOM.BoFormItemTypes.it_MATRIX)
                {
                    SAPbouiCOM.Matrix oMatrix = ((SAPbouiCOM.Matrix)(oForm.Items.Item(MatrixUID).Specific));

                    if (oMatrix.Columns.Item(ColUID).Editable == true)
                    {
                        if ((RowNum > 0 && RowNum <= oMatrix.RowCount))
                        {
                            string sDataBindTable = oMatrix.Columns.Item(ColUID).DataBind.TableName;
                            string sDataBindAlias = oMatrix.Columns.Item(ColUID).DataBind.Alias;
                            // The alias without its first two characters, the "U_" prefix, is the
                            // AliasID in CUFD. The editor opens only for type "M" fields whose
                            // EditType is not "B".
                            System.Data.DataTable result = evbetixMain.evbetixDI.EVBETIXExecuteCommandDataTable(string.Format("SELECT [TypeID], [EditType] FROM dbo.[CUFD] WHERE [TableID] = '{0}' AND [AliasID] ='{1}'", (sDataBindTable ?? string.Empty).Replace("'", "''"), sDataBindAlias.Substring(2, sDataBindAlias.Length - 2).Replace("'", "''")));
                            if (result.Rows.Count > 0 && result.Rows[0][0].ToString().Equals("M") && !result.Rows[0][1].ToString().Equals("B"))
                            {
                                SAPbouiCOM.EditText oMatrixCell = (SAPbouiCOM.EditText)oMatrix.Columns.Item(ColUID).Cells.Item(RowNum).Specific;
                                string sXML = Properties.Resources.TextEditor;
                                evbetixMain.Translation.GetForm("E000", ref sXML);
                                // The editor always gets the fixed UID "TxtEdit", which
                                // CloseEditor looks up. Only one editor can be open at a time.
                                SAPbouiCOM.Form oTxtForm = m_evbetixApplication.Forms.Item(this.CreateForm(sXML, "TxtEdit"));
                                ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("formuid")).Value = FormUID;
                                ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("matrix")).Value = MatrixUID;
                                ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("coluid")).Value = ColUID;
                                ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("rownum")).Value = RowNum.ToString();
                                ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("meldung")).Value = oMatrixCell.String;
                                oTxtForm.Items.Item("3").Click();
                            }
                        }
                    }
                }
                else if(oItem.Type == SAPbouiCOM.BoFormItemTypes.it_GRID)
                {
                    SAPbouiCOM.Grid oGrid = ((SAPbouiCOM.Grid)(oForm.Items.Item(MatrixUID).Specific));
                    int Icol = -1;
                    for (int I = 0; I < oGrid.Columns.Count; I++)
                    {
                        // Icol is the 1-based position of the column. If ColUID is not found, it
                        // stays at the column count.
                        Icol = I+1;
                        if (oGrid.Columns.Item(I).UniqueID == ColUID)
                            break;
                    }

                    //Spalte und Zeile  in welcher sich der Cursor befindet soll editierbar sein!
                    if (oGrid.Columns.Item(ColUID).Editable == true && oGrid.CommonSetting.GetCellEditable(RowNum+1, Icol) == true)
                    {
                        string sDataBindTable = oGrid.DataTable.UniqueID;
                        SAPbouiCOM.DataTable oDataTable = oForm.DataSources.DataTables.Item(sDataBindTable);

                        //Editor nur wenn Datatable-Column vom typ "ft_Text" ist!!!!!
                        if (oDataTable.Columns.Item(ColUID).Type == SAPbouiCOM.BoFieldsType.ft_Text)
                        {
                            // The grid row is mapped to the DataTable row index, because sorting
                            // or collapsing can make the two differ.
                            RowNum = oGrid.GetDataTableRowIndex(RowNum);
                            string sXML = Properties.Resources.TextEditor;
                            evbetixMain.Translation.GetForm("E000", ref sXML);
                            SAPbouiCOM.Form oTxtForm = m_evbetixApplication.Forms.Item(this.CreateForm(sXML, "TxtEdit"));
                            ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("formuid")).Value = FormUID;
                            ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("grid")).Value = sDataBindTable;
                            ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("coluid")).Value = ColUID;
                            ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("rownum")).Value = RowNum.ToString();
                            ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("meldung")).Value = oDataTable.GetValue(ColUID, RowNum).ToString();
                            oTxtForm.Items.Item("3").Click();
                        }
                    }
                }
                else if (oItem.Type == SAPbouiCOM.BoFormItemTypes.it_EXTEDIT)
                {
                    SAPbouiCOM.EditText oAEdit = (SAPbouiCOM.EditText)oItem.Specific;
                    string sDataBindTable = oAEdit.DataBind.TableName;
                    string sDataBindAlias = oAEdit.DataBind.Alias;
                    if (sDataBindTable != null)
                    {
                        System.Data.DataTable result = evbetixMain.evbetixDI.EVBETIXExecuteCommandDataTable(string.Format("SELECT [TypeID], [EditType] FROM dbo.[CUFD] WHERE [TableID] = '{0}' AND [AliasID] ='{1}'", sDataBindTable.Replace("'", "''"), sDataBindAlias.Substring(2, sDataBindAlias.Length - 2).Replace("'", "''")));
                        if (result.Rows.Count > 0 && result.Rows[0][0].ToString().Equals("M") && !result.Rows[0][1].ToString().Equals("B"))
                        {
                            string sXML = Properties.Resources.TextEditor;
                            evbetixMain.Translation.GetForm("E000", ref sXML);
                            SAPbouiCOM.Form oTxtForm = m_evbetixApplication.Forms.Item(this.CreateForm(sXML, "TxtEdit"));
                            ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("formuid")).Value = FormUID;
                            ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("matrix")).Value = oItem.UniqueID;
                            ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("coluid")).Value = "-1";
                            ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("rownum")).Value = "-1";
                            ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("meldung")).Value = oAEdit.String;
                            oTxtForm.Items.Item("3").Click();
                        }
                    }
                    else
                    {
                        string sXML = Properties.Resources.TextEditor;
                        evbetixMain.Translation.GetForm("E000", ref sXML);
                        SAPbouiCOM.Form oTxtForm = m_evbetixApplication.Forms.Item(this.CreateForm(sXML, "TxtEdit"));
                        ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("formuid")).Value = FormUID;
                        ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("matrix")).Value = oItem.UniqueID;
                        ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("coluid")).Value = "-1";
                        ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("rownum")).Value = "-1";
                        ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("meldung")).Value = oAEdit.String;
                        oTxtForm.Items.Item("3").Click();
                    }
                }
            }
        }

        /// <summary>
        /// Schließet einen Editor, welcher für die Bearbeitung des ausgewählten SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Item">Item</see>s oder, wenn columnUID=-1, die SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Matrix">Matrix</see>,
        /// verwendet wird.<br></br> 
        /// Standardmäßig wird die SAP-<see cref="SAPbouiCOM.EditText">EditText</see> auf den Inhalt mit dem bearbeiteten Wert gesetzt.
        /// </summary>
        public void CloseEditor()
        {
            // The caller form is stored in the "formuid" data source, and the target in
            // "matrix"/"grid", "coluid" and "rownum". A column of "-1" means a single text field
            // instead of a cell.
            SAPbouiCOM.Form oTxtForm = m_evbetixApplication.Forms.Item("TxtEdit");

            try
            {
                SAPbouiCOM.Form oForm = m_evbetixApplication.Forms.Item(((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("formuid")).Value);

                //Formular in den Update-Modus setzen, da Daten verändert werden
                if (oForm.Mode == SAPbouiCOM.BoFormMode.fm_OK_MODE)
                {
                    oForm.Mode = SAPbouiCOM.BoFormMode.fm_UPDATE_MODE;
                }

                if (((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("coluid")).Value != "-1")
                {
                    // A grid target is recognised by a non-empty "grid" value. The matrix path in
                    // OpenEditor does not set it, so that path depends on the data source starting
                    // empty.
                    if (((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("grid")).Value != "")
                    {
                        SAPbouiCOM.DataTable oTable = oForm.DataSources.DataTables.Item(((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("grid")).Value);
                        oTable.SetValue(((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("coluid")).Value, System.Convert.ToInt32(((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("rownum")).Value), ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("meldung")).Value);
                    }
                    else
                    {
                        SAPbouiCOM.Matrix oMatrix = (SAPbouiCOM.Matrix)oForm.Items.Item(((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("matrix")).Value).Specific;
                        SAPbouiCOM.EditText oMatrixCell = (SAPbouiCOM.EditText)oMatrix.Columns.Item(((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("coluid")).Value).Cells.Item(System.Convert.ToInt32(((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("rownum")).Value)).Specific;
                        oMatrixCell.Value = ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("meldung")).Value;
                    }
                }
                else
                {
                    //standardform - eintef
                    SAPbouiCOM.EditText oMatrixCell = (SAPbouiCOM.EditText)oForm.Items.Item(((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("matrix")).Value).Specific;
                    oMatrixCell.Value = ((SAPbouiCOM.UserDataSource)oTxtForm.DataSources.UserDataSources.Item("meldung")).Value;
                }
                oTxtForm.Close();
                oForm.Select();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Start eines EVBETIX-Fortschrittsbalkens.<br></br>
        /// Hiermit kann angezeigt werden, wie sich der Status eines Beleges verändert bzw. fortschreitet
        /// </summary>
        /// <param name="Message">der anzuzeigende Message-Text</param>
        /// <param name="MaxLength">die Max-Fortschrittsbalkenlänge</param>
        public void StartProgressBar(string Message, int MaxLength)
        {
            //Create a Progress-Bar (can be done by xml file, too)
            m_evbetixApplication.StatusBar.SetText("", SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_None);
            oProgress = m_evbetixApplication.StatusBar.CreateProgressBar(Message, MaxLength, true);
            oProgress.Value = 0; //Set to 0
        }

        /// <summary>
        /// Schritt eines EVBETIX-Fortschrittsbalkens.<br></br>
        /// Hiermit kann angezeigt werden, wie sich der Status eines Beleges verändert bzw. fortschreitet
        /// </summary>
        /// <param name="Step">der anzuzeigende Step</param>
        public void IncreaseProgressBar(int Step)
        {
            //recalc the Progress-Bars value
            if ((oProgress.Value + Step) <= oProgress.Maximum)
            {
                oProgress.Value = oProgress.Value + Step;
            }
        }

        /// <summary>
        /// Stopps des EVBETIX-Fortschrittsbalkens.<br></br>
        /// Durch den Stopps wird der Fortschrittsbalken ausgeblendet
        /// </summary>
        public void StopProgressBar()
        {
            oProgress.Stop();
            oProgress = null;
        }

        /// <summary>
        /// Methode für UI-API erstellte Frameworks!!<br></br>
        /// Persistierung der Werte werden nicht übernommen, da noch auf dem iteralten Datensatz ein Resize ausgeführt wird<br></br>
        /// EVBETIX-spezifische Klasse für die <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.ComboBox"/> wird initialisiert und mit den gewünschten Werten für die gewünschte Column gefüllt
        /// </summary>
        /// <param name="oXML">das XML-Dokument des EVBETIX-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Objekts, welches gefüllt werden soll</param>
        /// <param name="ItemUID">die <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.ComboBox"/>-UID</param>
        /// <param name="lValues">die Liste der zu befüllenden - EVBETIX-Specific initialisierten - <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.ComboBox"/>-Valiables, als 
        /// Sammelklasse für die ValidValue-Variable (wird im Framework verwendet)
        /// </param>
        public void FillComboBoxInitial(ref XmlDocument oXML, string ItemUID, List<ComboBoxValidValues> lValues)
        {
            string XmlValues = "<action type=\"add\">";
            //die ValidValues-Node aus der Matrix-Spalte erstellen
            foreach (ComboBoxValidValues oValue in lValues)
            {
                // Values are escaped so that quotes, ampersands and angle brackets do not break
                // the attribute values.
                XmlValues += string.Format("<ValidValue value=\"{0}\" description=\"{1}\"/>", ReplaceSigns(oValue.Value), ReplaceSigns(oValue.Description));
            }

            XmlValues += "</action>";

            //XML-Matrix-Objekt holen
            XmlNodeList oNodeListFather = oXML.SelectNodes(string.Format("/Application/forms/action/form/items/action[attribute::type='add']/item[attribute::uid='{0}']/specific/ValidValues", ItemUID));

            foreach (XmlNode oNode in oNodeListFather)
            {
                oNode.InnerXml = XmlValues;
            }
        }

        /// <summary>
        /// Methode für UI-API erstellte Frameworks!!<br></br>
        /// Persistierung der Werte werden nicht übernommen, da noch auf dem iteralten Datensatz ein Resize ausgeführt wird<br></br>
        /// EVBETIX-spezifische Klasse für die <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.ComboBox"/> innerhalb einer 
        /// <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Matrix"/> wird initialisiert und mit den gewünschten Werten für die gewünschte Column gefüllt
        /// </summary>
        /// <param name="oXML">das XML-Dokument des EVBETIX-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Objekts, welches gefüllt werden soll</param>
        /// <param name="ItemUID">die <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Matrix"/>-UID</param>
        /// <param name="ColumnUID">die <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.ComboBox"/>-UID</param>
        /// <param name="lValues">die Liste der zu befüllenden - EVBETIX-Specific initialisierten - <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.ComboBox"/>-Valiables, als 
        /// Sammelklasse für die ValidValue-Variable (wird im Framework verwendet)
        /// </param>
        public void FillMatrixComboBoxInitial(ref XmlDocument oXML, string ItemUID, string ColumnUID, List<ComboBoxValidValues> lValues)
        {
            string XmlValues = "<action type=\"add\">";
            //die ValidValues-Node aus der Matrix-Spalte erstellen
            foreach (ComboBoxValidValues oValue in lValues)
            {
                //     <action type="add"><ValidValue value="0" description="%0;1.apr.2014" /><ValidValue value="1" description="%1;31.mai.2014" /><ValidValue value="2" description="%2;31.jul.2014" /></action>
                XmlValues += string.Format("<ValidValue value=\"{0}\" description=\"{1}\"/>", ReplaceSigns(oValue.Value), ReplaceSigns(oValue.Description));
            }

            XmlValues += "</action>";

            //XML-Matrix-Objekt holen
            XmlNodeList oNodeListFather = oXML.SelectNodes(string.Format("/Application/forms/action/form/items/action[attribute::type='add']/item[attribute::uid='{0}']/specific/columns/action/column[./@uid='{1}']/ValidValues", ItemUID, ColumnUID));

            foreach (XmlNode oNode in oNodeListFather)
            {
                oNode.InnerXml = XmlValues;
            }
        }

        /// <summary>
        /// Methode für UI-API erstellte Frameworks!!<br></br>
        /// Persistierung der Werte werden nicht übernommen, da noch auf dem iteralten Datensatz ein Resize ausgeführt wird<br></br>
        /// EVBETIX-spezifische Klasse für die <see cref="SAPbouiCOM.ComboBox"/> innerhalb einer 
        /// <see cref="SAPbouiCOM.Matrix"/> wird initialisiert und mit den gewünschten Werten für die gewünschte Column gefüllt
        /// </summary>
        /// <param name="oXML">das XML-Dokument des EVBETIX-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Objekts, welches gefüllt werden soll</param>
        /// <param name="ItemUID">die <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Grid"/>-UID</param>
        /// <param name="ColumnUID">die <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.ComboBox"/>-UID</param>
        /// <param name="lValues">die Liste der zu befüllenden - EVBETIX-Specific initialisierten - <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.ComboBox"/>-Valiables, als 
        /// Sammelklasse für die ValidValue-Variable (wird im Framework verwendet)
        /// </param>
        public void FillGridComboBoxInitial(ref XmlDocument oXML, string ItemUID, string ColumnUID, List<ComboBoxValidValues> lValues)
        {
            string XmlValues = "";
            //die ValidValues-Node aus der Matrix-Spalte erstellen
            foreach (ComboBoxValidValues oValue in lValues)
            {
                //     <action type="add"><ValidValue value="0" description="%0;1.apr.2014" /><ValidValue value="1" description="%1;31.mai.2014" /><ValidValue value="2" description="%2;31.jul.2014" /></action>
                XmlValues += string.Format("<ValidValue Value=\"{0}\" Description=\"{1}\"/>", ReplaceSigns(oValue.Value == "" ? "0" : oValue.Value), ReplaceSigns(oValue.Description));
            }


            string Xpath = string.Format("/Application/forms/action/form/items/action[attribute::type='add']/item[attribute::uid='{0}']/specific/GridColumns/GridColumn[attribute::UniqueID='{1}']/ValidValues", ItemUID, ColumnUID);

            //XML-Matrix-Objekt holen
            XmlNodeList oNodeListFather = oXML.SelectNodes(Xpath);

            foreach (XmlNode oNode in oNodeListFather)
            {
                oNode.InnerXml = XmlValues;
            }
        }

        /// <summary>
        /// Weißt die ValidValues in einem XML-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/> den ComboBox-Item zu
        /// </summary>
        /// <param name="oForm">das ComboBox-Objekt</param>
        /// <param name="sGridUID">die <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Grid"/>-UID</param>
        /// <param name="sColumnUID">die <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.ComboBox"/>-UID</param>
        /// <param name="lValues">die oberste Tabelle, also das EVBETIX-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Objekt selbst</param>
        /// <remarks>
        /// Funktionierende Query:
        /// <para>SELECT 'A' AS "Code", 'Male' AS "Name" FROM "DUMMY" UNION ALL SELECT 'B' AS "Code", 'Female' AS "Name" FROM "DUMMY"</para>
        /// </remarks>
        public void FillGridComboBoxXML(ref SAPbouiCOM.Form oForm, string sGridUID, string sColumnUID, List<ComboBoxValidValues> lValues)
        {

            //WORKAROUND - start removing items
            SAPbouiCOM.Grid oGrid = (SAPbouiCOM.Grid)(oForm.Items.Item(sGridUID).Specific);
            SAPbouiCOM.ComboBoxColumn oCombo = (SAPbouiCOM.ComboBoxColumn)oGrid.Columns.Item(sColumnUID);

            // Existing values are removed first, because the batch XML below only adds values.
            while (oCombo.ValidValues.Count > 0)
            {
                oCombo.ValidValues.Remove(0, SAPbouiCOM.BoSearchKey.psk_Index);
            }
            //WORKAROUND END

            string sXML = "";

            //top
            sXML += GetFormXMLTop(ref oForm);

            sXML += string.Format("<item uid=\"{0}\"><specific><GridColumns><GridColumn UniqueID=\"{1}\"><ValidValues>", sGridUID, sColumnUID);
            //Füllt die ComboBox aus dem SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Params
            foreach (ComboBoxValidValues oValue in lValues)
            {
                // Entries with the value "IT" are skipped for grid and matrix columns.
                if (oValue.Value != "IT")
                {
                    sXML += string.Format("<ValidValue Value=\"{0}\" Description=\"{1}\"/>", ReplaceSigns(oValue.Value == "" ? "0" : oValue.Value), ReplaceSigns(oValue.Description));
                }
            }

            //bottom
            sXML += "</ValidValues></GridColumn></GridColumns></specific></item>";
            sXML += GetFormXMLBottom(ref oForm);

            try
            {
                //Muss FormXml sein
                m_evbetixApplication.LoadBatchActions(ref sXML);
            }
            catch { }

        }

        /// <summary>
        /// Weißt die ValidValues in einem XML-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/> den ComboButton-Item zu
        /// </summary>
        /// <param name="oForm">das ComboBox-Objekt</param>
        /// <param name="sItemUID">die <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.ComboBox"/>-UID</param>
        /// <param name="lValues">die oberste Tabelle, also das EVBETIX-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Objekt selbst</param>
        /// <remarks>
        /// Funktionierende Query:
        /// <para>SELECT 'A' AS "Code", 'Male' AS "Name" FROM "DUMMY" UNION ALL SELECT 'B' AS "Code", 'Female' AS "Name" FROM "DUMMY"</para>
        /// </remarks>
        public void FillComboButtonXML(ref SAPbouiCOM.Form oForm, string sItemUID, List<ComboBoxValidValues> lValues)
        {
            //WORKAROUND - start removing items
            SAPbouiCOM.ButtonCombo oButtonCombo = (SAPbouiCOM.ButtonCombo)oForm.Items.Item(sItemUID).Specific;

            while (oButtonCombo.ValidValues.Count > 0)
            {
                oButtonCombo.ValidValues.Remove(0, SAPbouiCOM.BoSearchKey.psk_Index);
            }
            //WORKAROUND END

            string sXML = "";

            //top
            sXML += GetFormXMLTop(ref oForm);

            sXML += string.Format("<item uid=\"{0}\"><specific><ValidValues><action type=\"add\">", sItemUID);
            //Füllt die ComboBox aus dem SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Params
            foreach (ComboBoxValidValues oValue in lValues)
            {
                sXML += string.Format("<ValidValue value=\"{0}\" description=\"{1}\"/>", ReplaceSigns(oValue.Value), ReplaceSigns(oValue.Description));
            }

            //bottom
            sXML += "</action></ValidValues></specific></item>";
            sXML += GetFormXMLBottom(ref oForm);

            try
            {
                //Muss FormXml sein
                m_evbetixApplication.LoadBatchActions(ref sXML);
            }
            catch { }

        }

        /// <summary>
        /// Weißt die ValidValues in einem XML-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/> den ComboBox-Item zu
        /// </summary>
        /// <param name="oForm">das ComboBox-Objekt</param>
        /// <param name="sItemUID">die <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.ComboBox"/>-UID</param>
        /// <param name="lValues">die oberste Tabelle, also das EVBETIX-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Objekt selbst</param>
        /// <remarks>
        /// Funktionierende Query:
        /// <para>SELECT 'A' AS "Code", 'Male' AS "Name" FROM "DUMMY" UNION ALL SELECT 'B' AS "Code", 'Female' AS "Name" FROM "DUMMY"</para>
        /// </remarks>
        public void FillComboBoxXML(ref SAPbouiCOM.Form oForm, string sItemUID, List<ComboBoxValidValues> lValues)
        {
            //WORKAROUND - start removing items
            SAPbouiCOM.ComboBox oCombo = (SAPbouiCOM.ComboBox)oForm.Items.Item(sItemUID).Specific;
            while (oCombo.ValidValues.Count > 0)
            {
                // Errors from Remove are ignored here. If a Remove keeps failing, Count never
                // drops and the loop does not end.
                try
                {
                    oCombo.ValidValues.Remove(0, SAPbouiCOM.BoSearchKey.psk_Index);
                }
                catch { }
            }
            //WORKAROUND END

            string sXML = "";
            //top
            sXML += GetFormXMLTop(ref oForm);

            sXML += string.Format("<item uid=\"{0}\"><specific><ValidValues><action type=\"add\">", sItemUID);

            //Füllt die ComboBox aus dem SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Params
            foreach (ComboBoxValidValues oValue in lValues)
            {
                sXML += string.Format("<ValidValue value=\"{0}\" description=\"{1}\"/>", ReplaceSigns(oValue.Value), ReplaceSigns(oValue.Description));
            }

            //bottom
            sXML += "</action></ValidValues></specific></item>";
            sXML += GetFormXMLBottom(ref oForm);

            try
            {
                //Muss FormXml sein
                m_evbetixApplication.LoadBatchActions(ref sXML);
            }
            catch { }
        }

        public string GetComboBoxXML(ref SAPbouiCOM.Form oForm, string sItemUID, List<ComboBoxValidValues> lValues)
        {
            //WORKAROUND - start removing items
            SAPbouiCOM.ComboBox oCombo = (SAPbouiCOM.ComboBox)oForm.Items.Item(sItemUID).Specific;

            //Remove alle ValidValues, damit der neue ComboBoxInhalt gefüllt werden kann
            while (oCombo.ValidValues.Count > 0)
            {
                oCombo.ValidValues.Remove(0, SAPbouiCOM.BoSearchKey.psk_Index);
            }
            //WORKAROUND END

            string sXML = "";

            // Unlike FillComboBoxXML, this only builds the item part and loads nothing. The old
            // values are already removed, so the caller must pass the result to UpdateFormXML.
            sXML += string.Format("<item uid=\"{0}\"><specific><ValidValues><action type=\"add\">", sItemUID);

            //Füllt die ComboBox aus dem SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Params
            foreach (ComboBoxValidValues oValue in lValues)
            {
                sXML += string.Format("<ValidValue value=\"{0}\" description=\"{1}\"/>", ReplaceSigns(oValue.Value), ReplaceSigns(oValue.Description));
            }

            //bottom
            sXML += "</action></ValidValues></specific></item>";
            return sXML;
        }

        /// <summary>
        /// aktualisiert die XML-Maske
        /// </summary>
        /// <param name="oForm">das Form-Objekt</param>
        /// <param name="sXMLPart">XML-Teil der eingebunden werden soll</param>
        public void UpdateFormXML(ref SAPbouiCOM.Form oForm, string sXMLPart)
        {

            string sXML = "";

            //top
            sXML += GetFormXMLTop(ref oForm);
            // sXMLPart must be one or more <item> elements, because it is inserted inside
            // <items><action type="update">.
            sXML += sXMLPart;
            //bottom
            sXML += GetFormXMLBottom(ref oForm);

            try
            {
                m_evbetixApplication.LoadBatchActions(ref sXML);
            }
            catch { }

        }

        /// <summary>
        /// Weißt die ValidValues in einem XML-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/> der Matrix-Spalte zu
        /// </summary>
        /// <param name="oForm">das ComboBox-Objekt</param>
        /// <param name="sMatrixUID">die <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Matrix"/>-UID</param>
        /// <param name="sColumnUID">die <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Matrix"/>-combobox column-UID</param>
        /// <param name="lValues">die oberste Tabelle, also das EVBETIX-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Objekt selbst</param>
        /// <remarks>
        /// Funktionierende Query:
        /// <para>SELECT 'A' AS "Code", 'Male' AS "Name" FROM "DUMMY" UNION ALL SELECT 'B' AS "Code", 'Female' AS "Name" FROM "DUMMY"</para>
        /// </remarks>
        public void FillMatrixComboBoxXML(ref SAPbouiCOM.Form oForm, string sMatrixUID, string sColumnUID, List<ComboBoxValidValues> lValues)
        {
            //WORKAROUND - start removing items
            SAPbouiCOM.Matrix oMatrix = (SAPbouiCOM.Matrix)(oForm.Items.Item(sMatrixUID).Specific);
            while (oMatrix.Columns.Item(sColumnUID).ValidValues.Count > 0)
            {
                oMatrix.Columns.Item(sColumnUID).ValidValues.Remove(0, SAPbouiCOM.BoSearchKey.psk_Index);
            }
            //WORKAROUND END

            string sXML = "";

            //top
            sXML += GetFormXMLTop(ref oForm);

            sXML += string.Format("<item uid=\"{0}\"><specific><columns><action type=\"update\"><column uid=\"{1}\"><ValidValues><action type=\"add\">", sMatrixUID, sColumnUID);
            //Füllt die ComboBox aus dem SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Params
            foreach (ComboBoxValidValues oValue in lValues)
            {
                if (oValue.Value != "IT")
                {
                    sXML += string.Format("<ValidValue value=\"{0}\" description=\"{1}\"/>", ReplaceSigns(oValue.Value), ReplaceSigns(oValue.Description));
                }
            }

            //bottom
            sXML += "</action></ValidValues></column></action></columns></specific></item>";
            sXML += GetFormXMLBottom(ref oForm);

            try
            {
                //Muss FormXml sein
                m_evbetixApplication.LoadBatchActions(ref sXML);
            }
            catch { }
        }

        public string GetMatrixComboBoxXML(ref SAPbouiCOM.Form oForm, string sMatrixUID, string sColumnUID, List<ComboBoxValidValues> lValues)
        {
            //WORKAROUND - start removing items
            SAPbouiCOM.Matrix oMatrix = (SAPbouiCOM.Matrix)(oForm.Items.Item(sMatrixUID).Specific);

            //Remove alle ValidValues, damit der neue ComboBoxInhalt gefüllt werden kann
            while (oMatrix.Columns.Item(sColumnUID).ValidValues.Count > 0)
            {
                oMatrix.Columns.Item(sColumnUID).ValidValues.Remove(0, SAPbouiCOM.BoSearchKey.psk_Index);
            }
            //WORKAROUND END

            string sXML = "";

            sXML += string.Format("<item uid=\"{0}\"><specific><columns><action type=\"update\"><column uid=\"{1}\"><ValidValues><action type=\"add\">", sMatrixUID, sColumnUID);

            //Füllt die ComboBox aus dem SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Params
            foreach (ComboBoxValidValues oValue in lValues)
            {
                if (oValue.Value != "IT")
                {
                    sXML += string.Format("<ValidValue value=\"{0}\" description=\"{1}\"/>", ReplaceSigns(oValue.Value), ReplaceSigns(oValue.Description));
                }
            }

            //bottom
            sXML += "</action></ValidValues></column></action></columns></specific></item>";

            return sXML;
        }

        /// <summary>
        /// Ein XML-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Item der exitierenden Maske wird sichtbar gesetzt
        /// </summary>
        /// <param name="oForm">das sichtbar zu setzende <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Objekt </param>
        /// <param name="sItemUID">die <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Item"/>-UID</param>
        /// <param name="bVisible">der Wert, der für die Sichtbarkeit des Item sorgt -> <see langword="false"/>= unsichtbar; 
        /// <see langword="true"/>= sichtbar</param>
        public void SetItemVisibleXML(ref SAPbouiCOM.Form oForm, string sItemUID, bool bVisible)
        {
            string sXML = "";
            //top
            sXML += GetFormXMLTop(ref oForm);

            //hier muss die AutoManagedAttribute mitübergeben werden, falls das Element einen scrollend Container hat
            sXML += string.Format("<item uid=\"{0}\"><AutoManagedAttribute><Attribute description=\"visible\" id=\"1\" modeAdd=\"{1}\" modeFind=\"{1}\" modeOk=\"{1}\" modeView=\"{1}\"/></AutoManagedAttribute></item>", sItemUID, bVisible ? "1" : "0");

            //bottom
            sXML += GetFormXMLBottom(ref oForm);

            try
            {
                //Muss FormXml sein
                m_evbetixApplication.LoadBatchActions(ref sXML);
            }
            catch { }
        }

        /// <summary>
        /// Erstellt einen XML-Part für ein SAP-Maske, der den gesamt-Part der Sichtbarkeit eines Onjekts darstellt, wenn es gemeinsam mit anderen Teilen verwendet werden soll!!
        /// </summary>
        /// <param name="sItemUID">die <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Item"/>-UID</param>
        /// <param name="bVisible">der Wert, der für die Sichtbarkeit des Item sorgt -> <see langword="false"/>= unsichtbar; 
        /// <see langword="true"/>= sichtbar</param>
        /// <returns>gibt den XML-Code als Teilstck wieder, der die Sichtbarkeit des Formular-Teils sicherstellt ODER für die Gesamt-Form übernommen wird!</returns>
        public string GetItemVisibleXML(string sItemUID, bool bVisible)
        {
            string sXML = "";
            //hier muss die AutoManagedAttribute mitübergeben werden, falls das Element einen scrollend Container hat
            sXML = string.Format("<item uid=\"{0}\"><AutoManagedAttribute><Attribute description=\"visible\" id=\"1\" modeAdd=\"{1}\" modeFind=\"{1}\" modeOk=\"{1}\" modeView=\"{1}\"/></AutoManagedAttribute></item>", sItemUID, bVisible ? "1" : "0");

            return sXML;
        }

        /// <summary>
        /// Ein XML-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Item der exitierenden Maske wird bearbeitbar (editierbar) gesetzt
        /// </summary>
        /// <param name="oForm">das bearbeitbar (editierbar) zu setzende <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Objekt</param>
        /// <param name="sItemUID">die <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Item"/>-UID</param>
        /// <param name="bEnable">der Wert, der für die Bearbeitbarkeit (Editierbarkeit) des Item sorgt -> <see langword="false"/>= gesperrt; 
        /// <see langword="true"/>= freigegeben</param>
        public void SetItemEnableXML(ref SAPbouiCOM.Form oForm, string sItemUID, bool bEnable)
        {
            string sXML = "";
            //top
            sXML += GetFormXMLTop(ref oForm);

            //hier muss die AutoManagedAttribute mitübergeben werden, falls das Element einen scrollend Container hat
            sXML += string.Format("<item uid=\"{0}\"><AutoManagedAttribute><Attribute description=\"editable\" id=\"2\" modeAdd=\"{1}\" modeFind=\"1\" modeOk=\"{1}\" modeView=\"{1}\"/></AutoManagedAttribute></item>", sItemUID, bEnable ? "1" : "0");

            //bottom
            sXML += GetFormXMLBottom(ref oForm);

            try
            {
                //Muss FormXml sein
                m_evbetixApplication.LoadBatchActions(ref sXML);
            }
            catch { }
        }

        /// <summary>
        /// Erstellt einen XML-Part für ein SAP-Maske, der den gesamt-Part der Editierbarkeit eines Onjekts darstellt, wenn es gemeinsam mit anderen Teilen verwendet werden soll!!
        /// </summary>
        /// <param name="sItemUID">die <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Item"/>-UID</param>
        /// <param name="bEnable">der Wert, der für die Bearbeitbarkeit (Editierbarkeit) des Item sorgt -> <see langword="false"/>= gesperrt; 
        /// <see langword="true"/>= freigegeben</param>
        /// <returns>gibt den XML-Code als Teilstck wieder, der die Editierbarkeit des Formular-Teils sicherstellt ODER für die Gesamt-Form übernommen wird!</returns>
        public string GetItemEnableXML(string sItemUID, bool bEnable)
        {
            string sXML = "";
            //hier muss die AutoManagedAttribute mitübergeben werden, falls das Element einen scrollend Container hat
            sXML = string.Format("<item uid=\"{0}\"><AutoManagedAttribute><Attribute description=\"editable\" id=\"2\" modeAdd=\"{1}\" modeFind=\"1\" modeOk=\"{1}\" modeView=\"{1}\"/></AutoManagedAttribute></item>", sItemUID, bEnable ? "1" : "0");

            return sXML;
        }

        /// <summary>
        /// Bestimmt die Vislblität und Bearbeitbarkeit eines Item
        /// </summary>
        /// <param name="oXML">das XML-Dokument des EVBETIX-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Objekts, welches gefüllt werden soll</param>
        /// <param name="ItemUID">die UID des zu bestimmenden Item</param>
        /// <param name="bVisible">the visibility des gelisteten Item</param>
        /// <param name="bEnable">the editability des gelisteten Item</param>
        public void SetItemEnableVisible(ref XmlDocument oXML, string ItemUID, bool bVisible, bool bEnable)
        {
            //Item soll unsichtbar sein, dann wirkungslos, bEnable auf false setzen
            if (bVisible == false)
            {
                // An invisible item is always locked as well.
                bEnable = false;
            }

            string AutoManagedValue = string.Format("<Attribute description=\"editable\" id=\"2\" modeAdd=\"{0}\" modeFind=\"1\" modeOk=\"{0}\" modeView=\"{0}\"/>", bEnable ? "1" : "0");
            AutoManagedValue += string.Format("<Attribute description=\"visible\" id=\"1\" modeAdd=\"{0}\" modeFind=\"1\" modeOk=\"{0}\" modeView=\"{0}\"/>", bVisible ? "1" : "0");

            //XML-Matrix-Objekt holen
            XmlNodeList oNodeListFather = oXML.SelectNodes(string.Format("/Application/forms/action/form/items/action[attribute::type='add']/item[attribute::uid='{0}']/AutoManagedAttribute", ItemUID));

            foreach (XmlNode oNode in oNodeListFather)
            {
                oNode.InnerXml = AutoManagedValue;
            }
        }

        #region XML-Writing...

        /// <summary>
        /// TESTED - Führt ein REplace in einem String durch.
        /// </summary>
        /// <param name="p">der zu durchsuchende String</param>
        /// <returns>den Replacten String</returns>
        public string ReplaceSigns(string p)
        {
            string RespString = p;

            // '&' must be replaced first, or the entities inserted afterwards would be escaped a
            // second time.
            RespString = RespString.Replace("&", "&amp;");
            RespString = RespString.Replace("\"", "&quot;");
            RespString = RespString.Replace("<", "&lt;");
            RespString = RespString.Replace(">", "&gt;");

            return RespString;
        }

        /// <summary>
        /// Erstellt einen XML-Top-Part für ein SAP-Maske, der Formular-Update-String beinhaltet, wenn es gemeinsam mit anderen Teilen verwendet werden soll!!
        /// </summary>
        /// <param name="oForm">das zu <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Objekt</param>
        /// <returns>gibt den XML-Code als Teilstck wieder, der die SAP-Form identifiziert, wenn ein XML-Part dieser innerhalb EVBETIX genutzt werden soll</returns>
        public string GetFormXMLTop(ref SAPbouiCOM.Form oForm)
        {
            string sXML = "";
            // The header opens an update for this form's items. It must be closed with
            // GetFormXMLBottom, which closes exactly these five elements.
            sXML = string.Format("<Application><forms><action type=\"update\"><form uid=\"{0}\"><items><action type=\"update\">", oForm.UniqueID);

            return sXML;
        }

        /// <summary>
        /// Erstellt einen XML-Top-Part für ein SAP-Maske, der den Bottom-Part eines Formular-Updates beinhaltet, wenn es gemeinsam mit anderen Teilen verwendet werden soll!!
        /// </summary>
        /// <param name="oForm">das zu <see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Objekt</param>
        /// <returns>gibt den XML-Code als Teilstck wieder, der die SAP-Form beendet</returns>
        public string GetFormXMLBottom(ref SAPbouiCOM.Form oForm)
        {
            string sXML = "";
            sXML = string.Format("</action></items></form></action></forms></Application>");

            return sXML;
        }
        #endregion XML-Writing...

        #region Population of DataTables

        /// <summary>
        /// Läd eine DataTable aus der gefüllten Database-<see cref="System.Data"/>.<see cref="DataTable"/> in die 
        /// gewünschten SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.DataTable"/>
        /// </summary>
        /// <param name="oTable"><see cref="System.Data.DataTable"/>  in der Datenstruktur-Tabelle</param>
        /// <param name="sTableName">der Name (UID-Bezeichner der Datatable), des SAPbouiCOM.DataTables-Objekts</param>
        /// <param name="oForm">das gewünschte SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Objekt</param>
        /// <returns>ob die Overkill-Methode geglückt ist bzw nicht das SAPbouiCOM.Matrix-Objekt korrupt geworden ist</returns>
        public bool GetTableContentFromDataTable(System.Data.DataTable oTable, string sTableName, ref SAPbouiCOM.Form oForm)
        {
            return this.GetTableContentFromDataTable(oTable.Select(), sTableName, ref oForm);
        }

        /// <summary>
        /// Läd eine bestimmte Anzahl der Zeilen einer DataTable aus der gefüllten Database-<see cref="System.Data"/>.<see cref="DataTable"/> in die 
        /// gewünschten SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.DataTable"/>
        /// </summary>
        /// <param name="oRows"><see cref="System.Data.DataRow"/>  aus <see cref="System.Data.DataTable"/></param>
        /// <param name="sTableName">der Name (UID-Bezeichner der Datatable), des SAPbouiCOM.DataTables-Objekts</param>
        /// <param name="oForm">das gewünschte SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Objekt</param>
        /// <returns>ob die Overkill-Methode geglückt ist bzw nicht das SAPbouiCOM.Matrix-Objekt korrupt geworden ist</returns>
        public bool GetTableContentFromDataTable(DataRow[] oRows, string sTableName, ref SAPbouiCOM.Form oForm)
        {
            bool bSucc = false;

            // With no rows the UI table is emptied and the call counts as successful.
            if (oRows.Length == 0)
            {
                SAPbouiCOM.DataTable oTableW;
                oTableW = oForm.DataSources.DataTables.Item(sTableName);
                //Tabelle leeren
                oTableW.Rows.Clear();
                return true;//nix zu tun
            }

            //Workaround for ambigious behavior in SAP B1 SE 9.2
            if (m_evbetixCompany.Version >= 920120 && m_evbetixCompany.Version <= 920130)
            {
                /// 
                /// Es wurde laut SAP B1 SDK 9.2 in SP02 bis inkl SP03 ein Fehler erkannt und noch nicht behoben
                /// Bugs and Fixes
                /// After an incompatible version update, non-serialized XML data for forms are loaded.
                /// Message XML has not been loaded due to no valid record(EXC_XML_ 108:No records in XML):
                ///      DataTable.LoadSerializedXML - Loading deserialized data, but XML already contains serialized data.
                /// Wait for the fix in upcoming SDK patch level for version 9.1 and 9.2.

                try
                {
                    oForm.Freeze(true);

                    bSucc = true;
                    SAPbouiCOM.DataTable oTableW;
                    oTableW = oForm.DataSources.DataTables.Item(sTableName);
                    //Tabelle leeren
                    oTableW.Rows.Clear();
                    //Spalten aus der UI-DataTable aus der Oberfläche holen, um so das Maximum der geladenen Spalten zu erhalten -> dynamisch und bereits in SQL geladen
                    Dictionary<string, SAPbouiCOM.BoFieldsType> lColumns = new Dictionary<string, SAPbouiCOM.BoFieldsType>();
                    for (int i = 0; i < oTableW.Columns.Count; i++)
                    {
                        SAPbouiCOM.DataColumn oColumn = oTableW.Columns.Item(i);
                        lColumns.Add(oColumn.Name, oColumn.Type);
                    }

                    EvbetixHelp oHelp = new EvbetixHelp();

                    //Hinzufügen der Datenzeilen
                    foreach (DataRow oRow in oRows)
                    {
                        oTableW.Rows.Add(1);
                        foreach (string sColumn in lColumns.Keys)
                        {
                            // Empty source values are left at the default of the new row. A source
                            // column missing from the UI table throws outside the try.
                            if (!string.IsNullOrEmpty(oRow[sColumn].ToString()))
                            {
                                try
                                {
                                    switch (lColumns[sColumn])
                                    {
                                        case SAPbouiCOM.BoFieldsType.ft_Date:
                                            oTableW.SetValue(sColumn, oTableW.Rows.Count - 1, oHelp.GetEVBETIXDataSourceDate(DateTime.Parse(oRow[sColumn].ToString())));
                                            break;
                                        case SAPbouiCOM.BoFieldsType.ft_Float:
                                        case SAPbouiCOM.BoFieldsType.ft_Measure:
                                        case SAPbouiCOM.BoFieldsType.ft_Percent:
                                        case SAPbouiCOM.BoFieldsType.ft_Price:
                                        case SAPbouiCOM.BoFieldsType.ft_Quantity:
                                        case SAPbouiCOM.BoFieldsType.ft_Rate:
                                        case SAPbouiCOM.BoFieldsType.ft_Sum:
                                            //Decimals
                                            oTableW.SetValue(sColumn, oTableW.Rows.Count - 1, oHelp.GetEVBETIXDataSourceDecimal(decimal.Parse(oRow[sColumn].ToString())));
                                            break;
                                        default:
                                            //Strings
                                            oTableW.SetValue(sColumn, oTableW.Rows.Count - 1, oRow[sColumn].ToString());
                                            break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    if (evbetixMain.TestRelease)
                                    {
                                        m_evbetixApplication.StatusBar.SetText(ex.Message, SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
                                    }
                                    evbetixMain.evbetixErrorLog.Log(LogType.Error, ex.Message);

                                    // A failed cell only sets the result to false; the remaining
                                    // cells are still filled.
                                    bSucc = false;
                                }
                            }
                        }
                    }


                }
                finally
                {
                    oForm.Freeze(false);

                }
            }
            else
            {
                // The XML path loads data only (dxs_DataOnly), so the UI DataTable must already
                // have columns with the same names.
                string sXML = GetTableContentFromDataTable(oRows, sTableName);

                if (!String.IsNullOrEmpty(sXML))
                {
                    try
                    {
                        oForm.Freeze(true);
                        SAPbouiCOM.DataTable oTableW = oForm.DataSources.DataTables.Item(sTableName);
                        oTableW.LoadSerializedXML(SAPbouiCOM.BoDataTableXmlSelect.dxs_DataOnly, sXML);
                        bSucc = true;
                    }
                    catch (Exception ex)
                    {
                        if (evbetixMain.TestRelease)
                        {
                            m_evbetixApplication.StatusBar.SetText(ex.Message, SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
                        }
                        evbetixMain.evbetixErrorLog.Log(LogType.Error, ex.Message);
                    }
                    finally
                    {
                        oForm.Freeze(false);
                    }
                }
            }
            return bSucc;
        }

        /// <summary>
        /// Erstellt ein serialisiertes XML-Dokument aus einer 1:1 kopierten DotNet-dataTable und ersetzt alle Sonderzeichen die von SAP
        /// nicht unterstützt werden.
        /// </summary>
        /// <param name="oRows"><see cref="System.Data.DataRow"/>  aus <see cref="System.Data.DataTable"/></param>
        /// <param name="sTableName">der Name (UID-Bezeichner der Datatable), des SAPbouiCOM.DataTables-Objekts</param>
        /// <returns>der serialisierte XML-String</returns>
        public string GetTableContentFromDataTable(DataRow[] oRows, string sTableName)
        {
            //Datei-String erstellen
            StringBuilder sBuilder = new StringBuilder();
            sBuilder.AppendLine(string.Format("<DataTable Uid=\"{0}\"><Rows>", sTableName));

            EvbetixHelp oHelp = new EvbetixHelp();

            if (oRows.Length > 0)
            {
                //Erstellt eine List von den Spalten der Datenbank
                List<DataTableColumn> columns = new List<DataTableColumn>();
                // The column layout is taken from the table of the first row, so all rows must
                // come from the same table.
                for (int d = 0; d < oRows[0].Table.Columns.Count; d++)
                {
                    columns.Add(new DataTableColumn(d, oRows[0].Table.Columns[d].ColumnName, oRows[0].Table.Columns[d].DataType));
                }
                //Defekte XML-Datei, wenn wir den TYPE der Datenbank (als c# Typ) "Bool" enthaöten....dann die Daten sicher konvertieren
                //Es wird hier ein String-Wert benötigt = "Y" oder "N" ... wenn aber das Format NUmeric ist kommt ein Error, deswegen sicherstellen dass hier korrekt konvertiert wird

                //die Datenzeilen werden gleichzeitig bearbeitet
                foreach (DataRow oRow in oRows)
                {
                    sBuilder.AppendLine("<Row><Cells>");

                    foreach (DataTableColumn oColumn in columns)
                    {
                        if (oColumn.DataType == typeof(decimal))
                        {
                            // Empty decimals become "0", empty integers "0", empty dates an empty
                            // string, and empty booleans "N".
                            sBuilder.AppendLine(string.Format("<Cell><ColumnUid>{0}</ColumnUid><Value>{1}</Value></Cell>", oColumn.Name, (string.IsNullOrEmpty(oRow[oColumn.Index].ToString()) ? "0" : oHelp.GetEVBETIXDataSourceDecimal(decimal.Parse(oRow[oColumn.Index].ToString())))));
                        }
                        else if (oColumn.DataType == typeof(Int32))
                        {
                            sBuilder.AppendLine(string.Format("<Cell><ColumnUid>{0}</ColumnUid><Value>{1}</Value></Cell>", oColumn.Name, (string.IsNullOrEmpty(oRow[oColumn.Index].ToString()) ? "0" : oRow[oColumn.Index].ToString())));
                        }
                        else if (oColumn.DataType == typeof(DateTime))
                        {
                            sBuilder.AppendLine(string.Format("<Cell><ColumnUid>{0}</ColumnUid><Value>{1}</Value></Cell>", oColumn.Name, (string.IsNullOrEmpty(oRow[oColumn.Index].ToString()) ? "" : oHelp.GetEVBETIXDataSourceDate(DateTime.Parse(oRow[oColumn.Index].ToString())))));
                        }
                        else if (oColumn.DataType == typeof(bool))
                        {
                            try
                            {
                                // True becomes "Y" and false becomes "N". Values that cannot be
                                // parsed also give "N", because the UI table expects Y/N text
                                // here.
                                sBuilder.AppendLine(string.Format("<Cell><ColumnUid>{0}</ColumnUid><Value>{1}</Value></Cell>", oColumn.Name, (string.IsNullOrEmpty(oRow[oColumn.Index].ToString()) ? "N" : bool.Parse(oRow[oColumn.Index].ToString()) == true ? "Y" : "N")));
                            }
                            catch
                            {
                                sBuilder.AppendLine(string.Format("<Cell><ColumnUid>{0}</ColumnUid><Value>{1}</Value></Cell>", oColumn.Name, "N"));
                            }
                        }
                        else
                        {
                            //FreeText
                            sBuilder.AppendLine(string.Format("<Cell><ColumnUid>{0}</ColumnUid><Value>{1}</Value></Cell>", oColumn.Name, (string.IsNullOrEmpty(oRow[oColumn.Index].ToString()) ? "" : ReplaceSigns(oRow[oColumn.Index].ToString()))));
                        }
                    }

                    //append the columns to the row tag
                    sBuilder.AppendLine("</Cells></Row>");
                }

            }

            //DataTable Datei-Footer anfügen
            sBuilder.AppendLine("</Rows></DataTable>");

            return sBuilder.ToString();
        }

        /// <summary>
        /// Die Methode erstellt einen XML-String aus einer gefüllten DotNet-datatable generiert. Um die Daten der
        /// gefüllten Tabelle anzuzeigen
        /// </summary>
        /// <param name="oTable">die gefüllte Database-<see cref="System.Data"/>.<see cref="DataTable"/></param>
        /// <param name="sTableName">der Name (UID-Bezeichner der Datatable), des SAPbouiCOM.DataTables-Objekts</param>
        /// <returns>der serialisierte XML-String</returns>
        public string GetTableContentFromDataTable(System.Data.DataTable oTable, string sTableName)
        {
            return this.GetTableContentFromDataTable(oTable.Select(), sTableName);
        }

        #region Helper-Klasse für das gleichzeitige Füllen der Columnen und zugleich die Datenset abzufragen....
        /// <summary>
        /// Helper-Klasse für das gleichzeitige Füllen der Columnen und zugleich die Datenset abzufragen....<see href="Quelle: http://stackoverflow.com/questions/16582030/what-is-the-best-way-to-populate-a-sap-datatable-from-an-artbitrary-oledbdatatab"/>
        /// </summary>
        private class DataTableColumn
        {
            /// <summary>
            /// Index, Position der Column
            /// </summary>
            public int Index { get; set; }

            /// <summary>
            /// Name der Spalte
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Datentype der Spalte
            /// </summary>
            public Type DataType { get; set; }

            /// <summary>
            /// Constructor, wo die übergebene Column und die übergebenen Daten gesetzt werden.
            /// </summary>
            /// <param name="iIndex">der Index des Wertes der Column --> Position</param>
            /// <param name="sName">der Name der Column</param>
            /// <param name="oType">der Datatype der Column; siehe <see cref="System.Type"/></param>
            public DataTableColumn(int iIndex, string sName, Type oType)
            {
                this.Index = iIndex;
                this.Name = sName;
                this.DataType = oType;
            }
        }
        #endregion Helper-Klasse für das gleichzeitige Füllen der Columnen und zugleich die Datenset abzufragen....
        #endregion Population of DataTables

        /// <summary>
        /// Diese Methode setzt einen Filter in ein CFL und bestimmt somit welche Daten dann im Popup des Auswahl-OK-Buttons 
        /// dargestellt werden sollen!
        /// </summary>
        /// <param name="oForm">das SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Objekt</param>
        /// <param name="sValue">der Parameter nach dem wird gefiltert</param>
        /// <param name="sCheckColumn">der DataTable-Name der zum Abgleich verwendet werden soll</param>
        /// <param name="sCFLName">der Name des auszugebenden CFLs</param>
        public void SetCFLCondition(ref SAPbouiCOM.Form oForm, string sValue, string sCheckColumn, string sCFLName)
        {
            DataTable oParam = new DataTable();
            oParam.Columns.Add(sCheckColumn, typeof(string));
            DataRow oRow = oParam.NewRow();
            oRow[0] = sValue;
            oParam.Rows.Add(oRow);
            this.SetCFLCondition(ref oForm, oParam, sCheckColumn, sCFLName);
        }

        /// <summary>
        /// Diese Methode setzt zusätzlich zur Methode <see cref="EvbetixUI.SetCFLCondition(ref SAPbouiCOM.Form, string, string, string)"/>
        /// über einen Filter den ein CFL und bestimmt somit welche Daten dann im Popup des Auswahl-OK-Buttons 
        /// dargestellt werden sollen!
        /// </summary>
        /// <param name="oForm">das SAP-<see cref="SAPbouiCOM"/>.<see cref="SAPbouiCOM.Form"/>-Objekt</param>
        /// <param name="oTable">der Parameter nach dem gefiltert wird, das Array</param>
        /// <param name="sCheckColumn">der DataTable-Name der zum Abgleich verwendet werden soll</param>
        /// <param name="sCFLName">der Name des auszugebenden CFLs</param>
        public void SetCFLCondition(ref SAPbouiCOM.Form oForm, DataTable oTable, string sCheckColumn, string sCFLName)
        { //where BPLId in( '1', '2' )
            StringBuilder sBuilder = new StringBuilder();

            int iCount = 0;
            foreach (DataRow oCountRow in oTable.Rows)
            {
                if (!string.IsNullOrEmpty(oCountRow[0].ToString()))
                {
                    iCount++;
                }
            }

            int i = 0;
            foreach (DataRow oRow in oTable.Rows)
            {
                if (!string.IsNullOrEmpty(oRow[0].ToString()))
                {
                    // The conditions are chained with OR (relationship 99). The first condition
                    // opens two brackets and the last closes two, so for values 1, 2 this gives
                    // ((alias = 1 OR alias = 2)).
                    sBuilder.AppendLine(string.Format("<condition alias=\"{4}\" bracket_close_num=\"{2}\" bracket_open_num=\"{1}\" cond_value=\"{0}\" operation=\"1\" relationship=\"{3}\" cond_end_val=\"\" compare_fields=\"0\" compared_field_alias=\"\"/>", oRow[0].ToString(), i == 0 ? "2" : "1", i == iCount - 1 ? "2" : "1", i == iCount - 1 ? "0" : "99", sCheckColumn));
                    // Empty values are skipped, and i counts only the emitted conditions.
                    i++;
                }
            }

            SAPbouiCOM.ChooseFromList oForm1Cfl1;
            oForm1Cfl1 = oForm.ChooseFromLists.Item(sCFLName);
            SAPbouiCOM.Conditions oForm1Cfl1Conposs = (SAPbouiCOM.Conditions)m_evbetixApplication.CreateObject(SAPbouiCOM.BoCreatableObjectType.cot_Conditions);

            //ohne Werte eine leere Bedingung setzen
            if (oTable.Rows.Count == 0)
            {
                sBuilder.AppendLine(string.Format("<condition alias=\"{0}\" bracket_close_num=\"1\" bracket_open_num=\"1\" cond_value=\"\" operation=\"1\" relationship=\"0\" cond_end_val=\"\" compare_fields=\"0\" compared_field_alias=\"\"/>", sCheckColumn));
            }

            string sCFLPossConditions = "<?xml version=\"1.0\" encoding=\"UTF-16\" ?><conditions>" + sBuilder.ToString() + "</conditions>";

            oForm1Cfl1Conposs.LoadFromXML(sCFLPossConditions);
            oForm1Cfl1.SetConditions(oForm1Cfl1Conposs);
        }

        /// <summary>
        /// Gibt eines der Standard-Praise-Felder (SAPbouiCOM) als decimal zurück
        /// Wichtig!! bei Sonderformaten ($) mit CalcStr auf den Wert gehen, damit das Ergebnis als decimal abgerufen werden kann
        /// </summary>
        /// <param name="oEdit">das SAP-SAPbouiCOM-das gelesene Textfeld</param>
        /// <returns>den Wert als decimal zurück|wenn kein Wert im parsebaren Format oder in einem "Zehnerformat" kommt, dann Ausgabe NULL</returns>
        public decimal? GetPriceFieldAsDecimal(SAPbouiCOM.EditText oEdit)
        {
            //Rückgabewert hier. Falls der Preis ungültig ist oder das Format nicht stimmt, soll ein NULL-Wert zurückgegeben werden!
            decimal? fValue = null;

            //zuerst den Wert ermitteln
            string sValue = oEdit.Value;

            if (!string.IsNullOrEmpty(sValue))
            {
                //Wegen Wert aus Matrix etc... es kann zu Fehlern kommen, falls das Price-Field im Format "Waehrung" erscheint, dann wird dieses evtl(MatrixCell) eingeschränkt sein
                //deswegen ist eine Umwandlung der Ziffern per decimal.parse nicht immer möglich
                if (sValue.Contains(" "))
                {
                    //um Format zu entfernen ($, € etc...)
                    sValue = sValue.Split(" ".ToCharArray())[0];
                }

                string sResp = "";

                bool bComma = false;

                char[] pValue = sValue.ToCharArray();

                // Walks the characters from right to left so that only the rightmost '.' or ','
                // becomes the decimal point. Any earlier separators are treated as thousands marks
                // and dropped. For example "1.234,56" gives "1234.56".
                for (int i = pValue.Length - 1; i >= 0; i--)
                {
                    //um negative Werte zu vermeiden
                    if (Char.IsNumber(pValue[i]) == true)
                    {
                        // Only digits are kept, so a leading minus sign is dropped and the result
                        // is never negative.
                        sResp = pValue[i] + sResp;
                    }
                    else if (pValue[i].Equals('.') || pValue[i].Equals(','))
                    {
                        //Beide Kommazeichen dir es gibt verwenden.
                        if (bComma == false)
                        {
                            bComma = true;
                            sResp = "." + sResp;
                        }
                    }
                }

                //%-Zeichen = Returnwert leer; Return ansonsten Resp.ToString
                if (!String.IsNullOrEmpty(sResp))
                {
                    // When no digits are found, for example for a percentage-only or empty cell,
                    // sResp stays empty and the method returns null.
                    fValue = evbetixMain.evbetixHelp.GetDecimalFromEVBETIXDataSource(sResp);
                }
            }

            return fValue;

        }

        /// <summary>
        /// Schaltet das Zeichnen eines Formulars ab, solange es neu aufgebaut wird (Gegenstück: <see cref="EnableFormAfterDrawing"/>).
        /// </summary>
        public void DisableFormForDrawing(SAPbouiCOM.Form oForm)
        {
            oForm.Freeze(true);
        }

        /// <summary>
        /// Schaltet das Zeichnen eines Formulars nach dem Aufbau wieder ein.
        /// </summary>
        public void EnableFormAfterDrawing(SAPbouiCOM.Form oForm)
        {
            oForm.Freeze(false);
        }

        /// <summary>
        /// Friert das Formular mit der UID ein ("true") oder gibt es wieder frei ("false").
        /// </summary>
        public void SetFrozenState(string FormUID, string State)
        {
            m_evbetixApplication.Forms.Item(FormUID).Freeze(bool.Parse(State));
        }

        /// <summary>
        /// Passt die Spaltenbreiten einer Matrix (oder eines Grids) an ihren Inhalt an.
        /// </summary>
        public void AutoResizeMatrixColumns(string FormUID, string MatrixUID)
        {
            object oSpecific = m_evbetixApplication.Forms.Item(FormUID).Items.Item(MatrixUID).Specific;
            if (oSpecific is SAPbouiCOM.Grid)
                ((SAPbouiCOM.Grid)oSpecific).AutoResizeColumns();
            else
                ((SAPbouiCOM.Matrix)oSpecific).AutoResizeColumns();
        }

        #endregion EVBETIX-Specific Methods
    }
}
