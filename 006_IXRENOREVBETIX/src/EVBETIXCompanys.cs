using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Data.Common;
using System.Data.Odbc;

namespace IXRENOR.EVBETIX
{
    /// <summary>
    /// die Stammdatenklasse der Firmen
    /// </summary>
    public class EVBETIXCompanys
    {
        /// <summary>
        /// Privateigenschaft zur Eigenschaft UseTrusted
        /// </summary>
        private bool m_bUseTrusted;

        /// <summary>
        /// Privateigenschaft zur Eigenschaft UseRecordSet
        /// </summary>
        private bool m_bUseRecordSet;

        /// <summary>
        /// Privateigenschaft zu der Eigenschaft CompanyCode
        /// </summary>
        private string m_CompanyCode;

        /// <summary>
        /// Privateigenschaft zu der Eigenschaft CompanyName
        /// </summary>
        private string m_CompanyName;

        /// <summary>
        /// Privateigenschaft zu der Eigenschaft ServerName
        /// </summary>
        private string m_ServerName;

        /// <summary>
        /// Privateigenschaft zu der Eigenschaft CompanyDB
        /// </summary>
        private string m_CompanyDB;

        /// <summary>
        /// Privateigenschaft zu der Eigenschaft ConnectionString
        /// </summary>
        private string m_ConnectionString;

        /// <summary>
        /// Privateigenschaft zu der Eigenschaft DbUser
        /// </summary>
        private string m_DbUser = "";

        /// <summary>
        /// Privateigenschaft zu der Eigenschaft DbPassword
        /// </summary>
        private string m_DbPassword;

        /// <summary>
        /// Privateigenschaft zu der Eigenschaft Hana
        /// </summary>
        private bool m_Hana;

        /// <summary>
        /// ergibt True wenn die Connection angewendet werden kann.
        /// </summary>
        public bool Connected
        {
            get
            {
                // wenn ein RecordSet verwendet wird zeigt Connected immer True zurück
                if (m_bUseRecordSet)
                    return true;

                // Each read of Connected runs a real query against the database, so reading it
                // repeatedly costs a round trip each time. Every failure is reported as false,
                // never thrown.
                if (!bHana)
                {
                    try
                    {
                        DataTable dt = new DataTable();

                        // An empty result still counts as success, so this only checks that login
                        // and database access work. SqlDataAdapter.Fill opens and closes the
                        // connection itself.
                        SqlDataAdapter dataadapter = new SqlDataAdapter(@"select top 1 name from dbo.sysobjects where Type ='U'", ConnectionString);
                        
                        dataadapter.Fill(dt);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
                else
                {

                    try
                    {
                        DataTable dt = new DataTable();

                        // The using block disposes the connection on every path, including the
                        // early return false in the inner catch.
                        using(OdbcConnection objCon = new OdbcConnection(ConnectionString))
                        {
                            try
                            {
                                // The company database name is used as the schema, and embedded
                                // double quotes are doubled so it stays one quoted identifier. For
                                // example, a"b becomes "a""b". A null name becomes "".
                                string strCmd = string.Format("SELECT \"CompnyName\" FROM \"{0}\".\"OADM\"", (m_CompanyDB ?? "").Replace("\"", "\"\"")); 
                                OdbcCommand objCmd = new OdbcCommand(strCmd, objCon);
                              
                                objCon.Open();
                                objCmd.ExecuteScalar();
                                
                            }
                            catch (Exception)
                            {
                                return false;
                            }                      
                        }
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// zeigt mit True ob die Datenbankvernindung mit den vertrauenswürdigen Anmeldungsinformationen hergestellt wurde. 
        /// Wenn so muss bei der Anzeige der Datenbanken der EVBETIX Main Schirm Not Responding anzeigen.
        /// </summary>
        public bool UseTrusted
        {
            get { return m_bUseTrusted; }
        }

        /// <summary>
        /// wenn True wurde beim Initializeren des Proxies ein RecordSet übergeben. Dann werden alle sqls über ein RecordSet ausgeführt
        /// </summary>
        public bool UseRecordSet
        {
            get { return m_bUseRecordSet; }
        }

        /// <summary>
        /// der Firmencode, der im Connector zugeordnet wird. Wenn nach einem EVBETIXCode gesucht wird geschieht das mit diesem Feld.
        /// </summary>
        public string CompanyCode
        {
            get { return m_CompanyCode; }
            set { m_CompanyCode = value; }
        }

        /// <summary>
        /// Eigentlich nur für die Präsentation, wird automatisch aus der Datenbank geholt
        /// </summary>
        public string CompanyName
        {
            get { return m_CompanyName; }
            set { m_CompanyName = value; }
        }

        /// <summary>
        /// der Servername mit dem Port wie: 192.168.1.1,1433
        /// </summary>
        public string ServerName
        {
            get { return m_ServerName; }
            set { m_ServerName = value; }
        }

        /// <summary>
        /// der Datenbankname auf dem SQL Server
        /// </summary>
        public string CompanyDB
        {
            get { return m_CompanyDB; }
            set { m_CompanyDB = value; }
        }


		/// <summary>
        /// der Dbconnectionstring im Loginformat
        /// </summary>
        public string ConnectionString
        {
            get { return m_ConnectionString; }
            set { m_ConnectionString = value; }
        }
		
		/// <summary>
        /// der Datenbankusername
        /// </summary>
        public string DbUser
        {
            get { return m_DbUser; }
            set { m_DbUser = value; }
        }


		/// <summary>
        /// das Datenbankpasswort
        /// </summary>
        public string DbPassword
        {
            get { return m_DbPassword; }
            set { m_DbPassword = value; }
        }
		
		/// <summary>
        /// ist DB HANA ?
        /// </summary> 
		public bool bHana
		{
			get { return m_Hana; }
			set { m_Hana = value; }
		}
		 

        /// <summary>
        /// Standardkonstruktor
        /// </summary>
        public EVBETIXCompanys()
        {

        }


        /// <summary>
        /// Standardkonstruktorr
        /// </summary>
        /// <param name="CompanyCode">der Code zur Firma die im Proxy verwendet werden soll.</param>
        /// <param name="CompanyName">der Anzeigename der Firma</param>
        /// <param name="CompanyDB">der Datenbankname der Firma</param>
        /// <param name="ServerName">der Servername bzw IP Adresse</param>
        /// <param name="DbUser">der Datenbankbenutzername</param>
        /// <param name="DbPassword">das Datenbankpasswort</param>
		/// <param name="bHana">ist das ein HANADB</param>
        public EVBETIXCompanys(string CompanyCode, string CompanyName, string CompanyDB, string ServerName, string DbUser, string DbPassword, bool bHana, bool bUseRecordSet)
        {
            this.m_bUseTrusted = false;
            this.m_bUseRecordSet = bUseRecordSet;


            this.m_CompanyCode = CompanyCode;
            this.m_CompanyName = CompanyName;
            this.m_CompanyDB = CompanyDB;
            this.m_ServerName = ServerName;
            this.m_DbUser = DbUser;
            this.m_DbPassword = DbPassword;
            this.m_Hana = bHana;

            // The connection string is built once, here. Later changes through the setters for
            // server, database, user, password or bHana do not update ConnectionString until it is
            // reassigned.
            m_ConnectionString = SetConnectionString();
        }

        /// <summary>
        /// Standardkonstruktr, der Datenbankbenutzername und Password werden nicht benötigt, da hier die Firma über das Trustedlogin verbunden wird
        /// </summary>
        /// <param name="CompanyCode">der Code zur Firma die im Proxy verwendet werden soll.</param>
        /// <param name="CompanyName">der Anzeigename der Firma</param>
        /// <param name="CompanyDB">der Datenbankname der Firma</param>
        /// <param name="ServerName">der Servername bzw IP Adresse</param>
        /// <param name="bHana">ist das ein HANADB</param>
        public EVBETIXCompanys(string CompanyCode, string CompanyName, string CompanyDB, string ServerName, bool bHana, bool bUseRecordSet)
        {
            this.m_bUseTrusted = true;
            this.m_bUseRecordSet = bUseRecordSet;


            this.m_CompanyCode = CompanyCode;
            this.m_CompanyName = CompanyName;
            this.m_CompanyDB = CompanyDB;
            this.m_ServerName = ServerName;
            this.m_Hana = bHana;

            // Trusted mode keeps no credentials. A HANA string built in this mode still contains
            // "UID=;pwd=", because DbUser is "" and DbPassword is null.
            this.m_ConnectionString = SetConnectionString();

        }

		///<summary>DbUser
		///setzt die ConnectionString der Creditorenklasse
		///</summary>
		///<returns>ConnectionString</returns>
		public string SetConnectionString()
		{
			string Connectionstring = "";
			// SetConnectionString only returns the string and does not assign m_ConnectionString.
			// With server "srv,1433", database "DB1" and trusted login, it returns "Data
			// Source=srv;Initial Catalog=DB1;Integrated Security=True".
			if (!m_Hana)
				{
					Connectionstring += string.Format("Data Source={0};", m_ServerName);
					Connectionstring += string.Format("Initial Catalog={0};", m_CompanyDB);

					if (!m_bUseTrusted)
						Connectionstring += string.Format("Persist Security Info=True;User ID={0};Password={1}", m_DbUser, m_DbPassword);
					else
						Connectionstring += "Integrated Security=True";
				}
				else
				{
					try
					{
						// The ODBC driver name has to match the process bitness. A 64-bit process
						// uses HDBODBC and a 32-bit process uses HDBODBC32. The braces let the
						// server node value contain characters such as ";".
						if (Environment.Is64BitProcess)
						{
							Connectionstring += "Driver=HDBODBC;SERVERNODE={" + m_ServerName + "};";
						}
						else
						{
							Connectionstring += "Driver=HDBODBC32;SERVERNODE={" + m_ServerName + "};";
						}

						Connectionstring += string.Format("UID={0};pwd={1}", m_DbUser, m_DbPassword);
					}
					catch
					{
						// This fallback assumes the 64-bit driver name when the bitness check
						// throws.
						Connectionstring += "Driver=HDBODBC;SERVERNODE={" + m_ServerName + "};";
						Connectionstring += string.Format("UID={0};pwd={1}", m_DbUser, m_DbPassword);
					}

				}
				return Connectionstring;
		}
    }
}
