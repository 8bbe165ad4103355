namespace Evbetix.ClientAgent.Model
{
    /// <summary>
    /// An add-on that the client is still installing, as kept in the install file.
    /// </summary>
    public class InstallingAddOn
    {
        public int ID { get; set; }
    }
}
