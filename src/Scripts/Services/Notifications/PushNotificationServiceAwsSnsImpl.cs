/*
 * Registers the device for push notifications through Amazon SNS, using Cognito credentials built
 * from an identity pool id. The constructor derives the AWS region from the pool id and validates
 * it. InitAndroid or InitIos must be called before RegisterDevice, which gets a GCM registration
 * id and creates an SNS platform endpoint for it. The endpoint ARN returned there is cached, and
 * that cached ARN is what UnregisterDevice deletes. Credentials and the SNS client are created on
 * first use and reused afterwards.
 */
using System;
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.Runtime;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using AWSSDK.Examples;
using UnityEngine;

public class PushNotificationServiceAwsSnsImpl : IPushNotificationService
{
    // Constants
    private readonly string m_awsRegionEndpointFromPoolId; // AWS region where the Cognito identity pool is located

    // Vars
    private RegionEndpoint m_cognitoRegion; // AWS region where the Cognito identity pool is located
    private RegionEndpoint m_snsRegion; // AWS region where the SNS topic is located
    /// <summary>
    /// Set only when endpoint creation in RegisterDevice succeeds. UnregisterDevice does nothing
    /// while it is null or empty.
    /// </summary>
    private string m_deviceTokenCache; // Cache for the device token
    private string m_endpointArnCache; // Cache for the platform endpoint Amazon Resource Name (ARN)
    private AWSCredentials m_credentialsCache; // Cache for the credentials
    private IAmazonSimpleNotificationService m_snsClient; // Cache for the Amazon Simple Notification Service client
    private int m_iosCheckForDeviceTokenCount;
    private string m_topicSubscriptionArn; // Cache for the topic subscription ARN
    private CronJobInvoker m_cronJobInvoker;

    // Inits
    private bool m_isInitialized;

    /// <summary>
    /// The region is the part of the pool id before the first ':'; for example, "eu-west-1:1234"
    /// gives "eu-west-1". It is matched case-insensitively against each known RegionEndpoint
    /// SystemName. An id without ':' makes IndexOf return -1, so Substring throws. An unknown
    /// region throws ArgumentException. Cognito and SNS use the same region.
    /// </summary>
    public PushNotificationServiceAwsSnsImpl(CronJobInvoker cronJobInvoker, string identityPoolId, string topicSubscriptionArn)
    {
        m_awsRegionEndpointFromPoolId = identityPoolId.Substring(0, identityPoolId.IndexOf(':'));
        m_topicSubscriptionArn = topicSubscriptionArn;

        RegionEndpoint srcRegion = null;
        // The loop has no break, so if more than one region matched, the last match would win.
        foreach (var region in RegionEndpoint.EnumerableAllRegions)
        {
            if (region.SystemName.ToLower().Equals(m_awsRegionEndpointFromPoolId.ToLower()))
            {
                srcRegion = region;
            }
        }
        if (srcRegion == null)
        {
            throw new ArgumentException(string.Format("awsRegionEndpoint {0} is not a valid RegionEndpoint value!",
                m_awsRegionEndpointFromPoolId));
        }
        m_cognitoRegion = srcRegion;
        m_snsRegion = srcRegion;

        m_identityPoolId = identityPoolId;
        m_cronJobInvoker = cronJobInvoker;
    }

    /// <summary>
    /// Read by Credentials when the Cognito credentials are first built. Changing it afterwards
    /// affects neither the cached credentials nor the SNS client.
    /// </summary>
    public string m_identityPoolId { get; set; }

    public string m_androidPlatformApplicationArn { get; set; }

    public string m_iOSPlatformApplicationArn { get; set; }

    public string m_googleConsoleProjectId { get; set; }


    /// <summary>
    /// Marks the service as initialized without setting the Google project id, so a later
    /// RegisterDevice call only logs and returns.
    /// </summary>
    public IPushNotificationService InitIos(string iOSPlatformApplicationArn)
    {
        if (string.IsNullOrEmpty(iOSPlatformApplicationArn))
        {
            throw new ArgumentException("iOSPlatformApplicationArn must not be null or empty!");
        }
        m_iOSPlatformApplicationArn = iOSPlatformApplicationArn;
        m_isInitialized = true;
        return this;
    }

    /// <summary>
    /// Both values are required, and either one being null or empty throws before any state
    /// changes. Only this init sets the project id that RegisterDevice needs.
    /// </summary>
    public IPushNotificationService InitAndroid(string googleConsoleProjectId, string androidPlatformApplicationArn)
    {
        if (string.IsNullOrEmpty(googleConsoleProjectId))
        {
            throw new ArgumentException("googleConsoleProjectId must not be set!");
        }
        if (string.IsNullOrEmpty(androidPlatformApplicationArn))
        {
            throw new ArgumentException("androidPlatformApplicationArn must not be set!");
        }
        m_googleConsoleProjectId = googleConsoleProjectId;
        m_androidPlatformApplicationArn = androidPlatformApplicationArn;
        m_isInitialized = true;
        return this;
    }

    private AWSCredentials Credentials
    {
        get
        {
            if (m_credentialsCache == null)
            {
                m_credentialsCache = new CognitoAWSCredentials(m_identityPoolId, m_cognitoRegion);
            }
            return m_credentialsCache;
        }
    }

    private IAmazonSimpleNotificationService SnsClient
    {
        get
        {
            if (m_snsClient == null)
            {
                m_snsClient = new AmazonSimpleNotificationServiceClient(Credentials, m_snsRegion);
            }
            return m_snsClient;
        }
    }

    /// <summary>
    /// Registers this PushNotificationServiceAwsSnsImpl with GCM for notifications.
    /// </summary>
    public void RegisterDevice()
    {
        DebugLog.Log(GetType(), "Registering device for remote push notifications");
        // A missing initialization throws, while a missing project id only logs and returns.
        if (!m_isInitialized)
        {
            throw new Exception("Please initialize " + GetType() + " before calling RegisterDevice()!");
        }

        if (string.IsNullOrEmpty(m_googleConsoleProjectId))
        {
            DebugLog.Log(GetType(), "sender id is null");
            return;
        }

        // GCM.Register hands the registration id to this callback. A null or empty id only logs an
        // error, and no endpoint is created.
        GCM.Register(regId =>
        {
            // The regId is used by AWS SNS to also claim device communications
            if (string.IsNullOrEmpty(regId))
            {
                DebugLog.Error(GetType(), "Failed to get the registration id");
            }
            else
            {
                DebugLog.Log(GetType(), string.Format("Your registration Id is = {0}", regId));

                // Log into AWS SNS to register the device for notification
                SnsClient.CreatePlatformEndpointAsync(
                        new CreatePlatformEndpointRequest()
                        {
                            Token = regId,
                            PlatformApplicationArn = m_androidPlatformApplicationArn,
                        },
                    (result) =>
                    {
                        // A failed endpoint creation leaves the cached ARN unchanged and logs
                        // nothing.
                        if (result.Exception == null)
                        {
                            var response = result.Response;
                            m_endpointArnCache = response.EndpointArn;
                            DebugLog.Log(GetType(), string.Format("Platform endpoint arn is = {0}", response.EndpointArn));
                        }
                    }, null);
            }
        }, m_googleConsoleProjectId);
    }

    /// <summary>
    /// Deletes the AWS SNS platform endpoint of this device.
    /// </summary>
    public void UnregisterDevice()
    {

        if (!string.IsNullOrEmpty(m_endpointArnCache))
        {
            // Deletion runs asynchronously, and a failed result is not logged.
            SnsClient.DeleteEndpointAsync(new DeleteEndpointRequest() { EndpointArn = m_endpointArnCache },
                (result2) =>
                {
                    if (result2.Exception == null)
                    {
                        DebugLog.Log(GetType(),
                            "Deleted the AWS SNS notification endpoint. You will not get any new notifications");
                    }
                },
                null);
        }
    }

    private void CheckForDeviceToken()
    {
    }
}
