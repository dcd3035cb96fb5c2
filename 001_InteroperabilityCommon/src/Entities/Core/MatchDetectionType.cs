namespace Daldevel.Hub.Interoperability.Entities.Core
{
    /// <summary>
    /// How a web entry is matched to the page being visited.
    /// </summary>
    public enum MatchDetectionType
    {
        Url = 0,
        Domain = 1
    }
}
