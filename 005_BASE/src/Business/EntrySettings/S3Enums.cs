/*
 * Lists the S3-compatible storage providers and the Amazon region endpoints an entry can select.
 * Each member has an explicit integer, so reordering the lines keeps every value.
 */
namespace Daldevel.RemoteDesktopManager
{
    public enum S3ProviderType
    {
        amazonWebService = 0,
        greenqloud = 1,
        hosteurope = 2,
        other = 3,
    }

    public enum AmazonRegionEndpoint
    {
        UsEast1 = 0,
        UsEast2 = 1,
        UsWest1 = 2,
        UsWest2 = 3,
        UsGovWest1 = 4,
        CaCentral1 = 5,
        SaEast1 = 6,
        EuCentral1 = 7,
        EuWest1 = 8,
        EuWest2 = 9,
        EuWest3 = 10,
        EuNorth1 = 11,
        ApNortheast1 = 12,
        ApNortheast2 = 13,
        ApNortheast3 = 14,
        ApSouth1 = 15,
        ApSoutheast1 = 16,
        ApSoutheast2 = 17,
        CnNorth1 = 18,
        CnNorthwest1 = 19,
    }
}
