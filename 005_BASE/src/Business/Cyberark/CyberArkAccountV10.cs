/*
 * Plain data holder for one account record: address, domain, identifier, name, safe name and
 * username.
 */
namespace Daldevel.RemoteDesktopManager.Business
{
    public class CyberArkAccountV10
    {
        public string Address { get; set; }
        public string Domain { get; set; }
        public string ID { get; set; }
        public string Name { get; set; }
        public string SafeName { get; set; }
        public string Username { get; set; }
    }
}
