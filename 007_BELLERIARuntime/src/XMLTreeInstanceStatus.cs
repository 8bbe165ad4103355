/*
 * Read-only pairing of a tree instance id with its TreeInstanceState; the constructor fixes both
 * values and there are no setters.
 */
namespace BELLERIA.Runtime
{
    public class XMLTreeInstanceStatus
    {
        private string strId;

        public string Id
        {
            get
            {
                return strId;
            }
        }

        private TreeInstanceState _status;
        public TreeInstanceState Status
        {
            get 
            {
                return _status;
            }
        }

        public XMLTreeInstanceStatus(string id, TreeInstanceState status)
        {
            strId = id;
            _status = status;
        }
    }
}
