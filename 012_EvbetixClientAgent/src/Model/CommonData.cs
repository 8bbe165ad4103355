/*
 * Holds only a settable integer ID, whose default is 0.
 */
namespace Evbetix.ClientAgent.Model
{
    public class CommonData
    {
        public int ID { get; set; }
    }
}
