// Stands in for the TeamPass client library's models (folders and items of the TeamPass REST API); partial so the
// library's other parts can add what they carry.
namespace TeamPassManagement
{
    public partial class TeamPassFolder
    {
        public string ID { get; set; }

        public string Title { get; set; }
    }

    public partial class TeamPassItem
    {
        public string ID { get; set; }

        public string Label { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }
    }
}
