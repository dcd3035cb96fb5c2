/*
 * Creates Amazon S3 clients from stored S3 connections or from raw keys, and creates buckets. It
 * also translates regions between three forms: the application's AmazonRegionEndpoint enum, the
 * SDK's RegionEndpoint, and the SDK's S3Region used for bucket location. The provider type drives
 * each choice: the AWS provider uses a region, the two fixed-host providers use a built-in service
 * URL and a single display label, and the other provider uses the connection's own URL.
 * GetAwsRegionFromEndpoint later matches the display names that GetRegionArray supplies. Failures
 * are not thrown to callers: S3 errors go through ManageAmazonS3Exception, other errors are logged
 * silently, and the client factories return null.
 */
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Util;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class S3Manager
    {
        /// <summary>
        /// Returns null when construction fails, so callers must check the result. The wait cursor
        /// shown during the call is disposed on every exit path.
        /// </summary>
        public static IAmazonS3 GetS3Client(S3Connection connection)
        {
            using (new AddOn.Controls.WaitCursor())
            {
                try
                {
                    var amazonS3Config = new AmazonS3Config();

                    // Only one of RegionEndpoint or ServiceURL is set, chosen by provider; a
                    // provider value with no case here leaves the SDK's default configuration.
                    switch (connection.S3Provider)
                    {
                        case S3ProviderType.amazonWebService:
                            amazonS3Config.RegionEndpoint = AmazonRegionEndpointToRegionEndpoint(connection.AmazonRegionEndpoint);
                            break;
                        case S3ProviderType.greenqloud:
                            amazonS3Config.ServiceURL = "https://s.greenqloud.com";
                            break;
                        case S3ProviderType.hosteurope:
                            amazonS3Config.ServiceURL = "https://cs.hosteurope.de";
                            break;
                        case S3ProviderType.other:
                            amazonS3Config.ServiceURL = connection.ServiceURL;
                            break;
                    }

                    return new AmazonS3Client(connection.AccessKeyId, connection.SecretAccessKeyID, amazonS3Config);
                }
                catch (AmazonS3Exception amazonS3Exception)
                {
                    ManageAmazonS3Exception(amazonS3Exception, "getting S3 Connection");
                }
                catch (Exception e)
                {
                    LogManager.LogSilentError(e);
                }

                return null;
            }
        }

        public static Amazon.RegionEndpoint AmazonRegionEndpointToRegionEndpoint(AmazonRegionEndpoint amazonRegionEndpoint)
        {
            // Maps each application region value to the SDK region of the same name, for example
            // EuWest3 to EUWest3; UsGovWest1 maps to USGovCloudWest1.
            switch (amazonRegionEndpoint)
            {
                case AmazonRegionEndpoint.ApNortheast1:
                    return Amazon.RegionEndpoint.APNortheast1;
                case AmazonRegionEndpoint.ApNortheast2:
                    return Amazon.RegionEndpoint.APNortheast2;
                case AmazonRegionEndpoint.ApNortheast3:
                    return Amazon.RegionEndpoint.APNortheast3;
                case AmazonRegionEndpoint.ApSouth1:
                    return Amazon.RegionEndpoint.APSouth1;
                case AmazonRegionEndpoint.ApSoutheast1:
                    return Amazon.RegionEndpoint.APSoutheast1;
                case AmazonRegionEndpoint.ApSoutheast2:
                    return Amazon.RegionEndpoint.APSoutheast2;
                case AmazonRegionEndpoint.CaCentral1:
                    return Amazon.RegionEndpoint.CACentral1;
                case AmazonRegionEndpoint.CnNorth1:
                    return Amazon.RegionEndpoint.CNNorth1;
                case AmazonRegionEndpoint.CnNorthwest1:
                    return Amazon.RegionEndpoint.CNNorthWest1;
                case AmazonRegionEndpoint.EuCentral1:
                    return Amazon.RegionEndpoint.EUCentral1;
                case AmazonRegionEndpoint.EuWest1:
                    return Amazon.RegionEndpoint.EUWest1;
                case AmazonRegionEndpoint.EuWest2:
                    return Amazon.RegionEndpoint.EUWest2;
                case AmazonRegionEndpoint.EuWest3:
                    return Amazon.RegionEndpoint.EUWest3;
                case AmazonRegionEndpoint.EuNorth1:
                    return Amazon.RegionEndpoint.EUNorth1;
                case AmazonRegionEndpoint.SaEast1:
                    return Amazon.RegionEndpoint.SAEast1;
                case AmazonRegionEndpoint.UsEast1:
                    return Amazon.RegionEndpoint.USEast1;
                case AmazonRegionEndpoint.UsEast2:
                    return Amazon.RegionEndpoint.USEast2;
                case AmazonRegionEndpoint.UsWest1:
                    return Amazon.RegionEndpoint.USWest1;
                case AmazonRegionEndpoint.UsWest2:
                    return Amazon.RegionEndpoint.USWest2;
                case AmazonRegionEndpoint.UsGovWest1:
                    return Amazon.RegionEndpoint.USGovCloudWest1;
            }

            // A value without a case falls back to USEast1 rather than failing.
            return Amazon.RegionEndpoint.USEast1;
        }

        public static IAmazonS3 GetS3Client(string awsAccessKey, string awsSecretAccessKey, Amazon.RegionEndpoint region)
        {
            using (new AddOn.Controls.WaitCursor())
            {
                // Same error handling as the connection-based overload: the error is reported or
                // logged and null is returned.
                try
                {
                    return new AmazonS3Client(awsAccessKey, awsSecretAccessKey, region);
                }
                catch (AmazonS3Exception amazonS3Exception)
                {
                    ManageAmazonS3Exception(amazonS3Exception, "getting S3 Connection with region");
                    return null;
                }
                catch (Exception e)
                {
                    LogManager.LogSilentError(e);
                    return null;
                }
            }
        }

        public static void ManageAmazonS3Exception(AmazonS3Exception amazonS3Exception, string action)
        {
            // ErrorCode may be null, so it is checked before Equals; the comparisons are ordinal
            // and case-sensitive.
            if ((amazonS3Exception.ErrorCode != null) &&
                ((amazonS3Exception.ErrorCode.Equals("InvalidAccessKeyId") || amazonS3Exception.ErrorCode.Equals("InvalidSecurity"))))
            {
                // Both credential-related codes show the same localized message rather than the
                // service's text.
                UIService.ShowErrorMessage(MsgResources.PleaseCheckTheProvidedAWSCredentials);
            }
            else if (amazonS3Exception.ErrorCode != null && amazonS3Exception.ErrorCode.Equals("BucketNotEmpty"))
            {
                // A bucket-not-empty error shows the service's own message to the user.
                UIService.ShowErrorMessage(amazonS3Exception.Message);
            }
            else
            {
                // Every other code is only logged. The action text completes the sentence: for
                // example, "creating a bucket" gives "occurred when creating a bucket with the
                // message ...".
                LogManager.LogSilentError(
                    $"An Error, number {amazonS3Exception.ErrorCode}, occurred when {action} with the message '{amazonS3Exception.Message}");
            }
        }

        public static S3Region GetAwsRegionFromEndpoint(string regionEndpointName)
        {
            // The name is matched against SDK display names, the same strings GetRegionArray lists
            // for the AWS provider. For instance, passing RegionEndpoint.USEast2.DisplayName
            // reaches the USEast2 check and returns USE2.
            foreach (var region in Amazon.RegionEndpoint.EnumerableAllRegions)
            {
                if (region.DisplayName == regionEndpointName)
                {
                    //Must match region to Code
                    if (region == Amazon.RegionEndpoint.USEast1)
                    {
                        return S3Region.US;
                    }
                    if (region == Amazon.RegionEndpoint.USEast2)
                    {
                        return S3Region.USE2;
                    }
                    if (region == Amazon.RegionEndpoint.USWest1)
                    {
                        return S3Region.USW1;
                    }
                    if (region == Amazon.RegionEndpoint.USWest2)
                    {
                        return S3Region.USW2;
                    }
                    if (region == Amazon.RegionEndpoint.APNortheast1)
                    {
                        return S3Region.APN1;
                    }
                    if (region == Amazon.RegionEndpoint.APNortheast2)
                    {
                        return S3Region.APN2;
                    }
                    if (region == Amazon.RegionEndpoint.APNortheast3)
                    {
                        return S3Region.APN3;
                    }
                    if (region == Amazon.RegionEndpoint.APSoutheast1)
                    {
                        return S3Region.APS1;
                    }
                    if (region == Amazon.RegionEndpoint.APSoutheast2)
                    {
                        return S3Region.APS2;
                    }
                    // APSouth1 pairs with APS3, while APS1 belongs to APSoutheast1.
                    // GetRegionEndpointFromS3Region uses the same pairing, so the two must change
                    // together.
                    if (region == Amazon.RegionEndpoint.APSouth1)
                    {
                        return S3Region.APS3;
                    }
                    if (region == Amazon.RegionEndpoint.CACentral1)
                    {
                        return S3Region.CAN1;
                    }
                    if (region == Amazon.RegionEndpoint.CNNorth1)
                    {
                        return S3Region.CN1;
                    }
                    if (region == Amazon.RegionEndpoint.CNNorthWest1)
                    {
                        return S3Region.CNW1;
                    }
                    if (region == Amazon.RegionEndpoint.EUCentral1)
                    {
                        return S3Region.EUC1;
                    }
                    if (region == Amazon.RegionEndpoint.EUWest1)
                    {
                        return S3Region.EUW1;
                    }
                    if (region == Amazon.RegionEndpoint.EUWest2)
                    {
                        return S3Region.EUW2;
                    }
                    if (region == Amazon.RegionEndpoint.EUWest3)
                    {
                        return S3Region.EUW3;
                    }
                    if (region == Amazon.RegionEndpoint.EUNorth1)
                    {
                        return S3Region.EUN1;
                    }
                    if (region == Amazon.RegionEndpoint.USGovCloudWest1)
                    {
                        return S3Region.GOVW1;
                    }
                    if (region == Amazon.RegionEndpoint.SAEast1)
                    {
                        return S3Region.SAE1;
                    }
                }
            }

            // Reached when no display name matches, or when a matching region has no check above.
            // The name is logged and US is returned, which GetRegionEndpointFromS3Region turns
            // back into USEast1.
            LogManager.LogSilentError("Returning default region in GetAwsRegionFromEndpoint, had received EndPointName : " + regionEndpointName);
            return S3Region.US;
        }

        public static void CreateBucket(S3Connection connection, IAmazonS3 client, string newBucketName, string regionEndpoint)
        {
            try
            {
                var request = new PutBucketRequest();
                request.BucketName = newBucketName;
                // A bucket region is set only for the AWS provider; for the other providers the
                // request carries no region and regionEndpoint is not used.
                if (connection.S3Provider == S3ProviderType.amazonWebService)
                {
                    request.BucketRegion = GetAwsRegionFromEndpoint(regionEndpoint);
                }
                // New buckets are always created with the Private canned ACL.
                request.CannedACL = S3CannedACL.Private;

                // Blocks on the async call. GetAwaiter().GetResult() rethrows the original
                // exception rather than an AggregateException, so the AmazonS3Exception handler
                // below still catches service errors.
                var res = client.PutBucketAsync(request).GetAwaiter().GetResult();
                // Only the HTTP status code is logged on success. The method returns nothing
                // either way, and failures show up only as a message or a log entry.
                LogManager.LogDebug(res.HttpStatusCode.ToString(), DebugLevel.Debug);
            }
            catch (AmazonS3Exception amazonS3Exception)
            {
                ManageAmazonS3Exception(amazonS3Exception, "creating a bucket");
            }
            catch (Exception e)
            {
                LogManager.LogSilentError(e);
            }
        }

        public static string[] GetRegionArray(S3ProviderType provider)
        {
            // The other provider, which takes its endpoint from the connection's own service URL,
            // gets an empty array.
            var result = new List<string>();
            switch (provider)
            {
                case S3ProviderType.amazonWebService:
                    result.AddRange(Amazon.RegionEndpoint.EnumerableAllRegions.Select(enumerableAllRegion => enumerableAllRegion.DisplayName));
                    break;
                case S3ProviderType.greenqloud:
                    result.Add("GreenQloud.ICELAND");
                    break;
                case S3ProviderType.hosteurope:
                    result.Add("HostEurope");
                    break;
            }
            return result.ToArray();
        }

        public static Amazon.RegionEndpoint GetRegionEndpointFromS3Region(S3Region s3Region)
        {
            // Reverses the pairing in GetAwsRegionFromEndpoint, so USEast2 to USE2 to USEast2
            // round-trips; an S3Region with no match falls back to USEast1.
            if (s3Region == S3Region.US)
            {
                return Amazon.RegionEndpoint.USEast1;
            }
            if (s3Region == S3Region.USE2)
            {
                return Amazon.RegionEndpoint.USEast2;
            }
            if (s3Region == S3Region.USW1)
            {
                return Amazon.RegionEndpoint.USWest1;
            }
            if (s3Region == S3Region.USW2)
            {
                return Amazon.RegionEndpoint.USWest2;
            }
            if (s3Region == S3Region.APN1)
            {
                return Amazon.RegionEndpoint.APNortheast1;
            }
            if (s3Region == S3Region.APN2)
            {
                return Amazon.RegionEndpoint.APNortheast2;
            }
            if (s3Region == S3Region.APN3)
            {
                return Amazon.RegionEndpoint.APNortheast3;
            }
            if (s3Region == S3Region.APS1)
            {
                return Amazon.RegionEndpoint.APSoutheast1;
            }
            if (s3Region == S3Region.APS2)
            {
                return Amazon.RegionEndpoint.APSoutheast2;
            }
            if (s3Region == S3Region.APS3)
            {
                return Amazon.RegionEndpoint.APSouth1;
            }
            if (s3Region == S3Region.CAN1)
            {
                return Amazon.RegionEndpoint.CACentral1;
            }
            if (s3Region == S3Region.CN1)
            {
                return Amazon.RegionEndpoint.CNNorth1;
            }
            if (s3Region == S3Region.CNW1)
            {
                return Amazon.RegionEndpoint.CNNorthWest1;
            }
            if (s3Region == S3Region.EUC1)
            {
                return Amazon.RegionEndpoint.EUCentral1;
            }
            if (s3Region == S3Region.EUW1)
            {
                return Amazon.RegionEndpoint.EUWest1;
            }
            if (s3Region == S3Region.EUW2)
            {
                return Amazon.RegionEndpoint.EUWest2;
            }
            if (s3Region == S3Region.EUW3)
            {
                return Amazon.RegionEndpoint.EUWest3;
            }
            if (s3Region == S3Region.EUN1)
            {
                return Amazon.RegionEndpoint.EUNorth1;
            }
            if (s3Region == S3Region.GOVW1)
            {
                return Amazon.RegionEndpoint.USGovCloudWest1;
            }
            if (s3Region == S3Region.SAE1)
            {
                return Amazon.RegionEndpoint.SAEast1;
            }

            return Amazon.RegionEndpoint.USEast1;
        }

        public static string GetDefaultEndpointNameForProvider(S3ProviderType providerType)
        {
            // The fixed labels match the single entries GetRegionArray offers for those providers;
            // the other provider gets an empty string.
            switch (providerType)
            {
                case S3ProviderType.amazonWebService:
                    return Amazon.RegionEndpoint.USEast1.DisplayName;
                case S3ProviderType.greenqloud:
                    return "GreenQloud.ICELAND";//Nothing much to choose inside GreenQloud
                case S3ProviderType.hosteurope:
                    return "HostEurope";
                default:
                    return string.Empty;
            }
        }

        public static string ReplaceStringIfDefault(string displayValue, S3ProviderType providerType)
        {
            // Returns an empty string when the value equals the provider's default. For AWS,
            // USEast1's display name becomes empty and any other region name is kept. For the
            // other provider the default is empty, so every value comes back unchanged.
            return displayValue == GetDefaultEndpointNameForProvider(providerType) ? string.Empty : displayValue;
        }
    }
}
