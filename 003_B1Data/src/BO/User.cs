/*
 * Holds a user's code, name and super-user flag as plain read/write properties, and inherits the
 * string ID from the shared base entity.
 */
using B1.Data.Base;

namespace B1.Data.BO
{
    public class User : BaseEntity
    {
        private string m_UserCode;

        public string UserCode
        {
            get { return m_UserCode; }
            set { m_UserCode = value; }
        }
        private string m_UserName;

        public string UserName
        {
            get { return m_UserName; }
            set { m_UserName = value; }
        }

        /// <summary>
        /// Defaults to false, so a new user is not a super user unless set.
        /// </summary>
        private bool mySuperUser;
        public bool IsSuperUser
        {
            get { return mySuperUser; }
            set { mySuperUser = value; }
        }
    }
}
