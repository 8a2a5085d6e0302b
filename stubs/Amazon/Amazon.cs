// Replacement for the AWS SDK for Unity's setup, region and sign-in types: plain stand-ins, no network.
using System;
using UnityEngine;

namespace Amazon
{
    public static class UnityInitializer
    {
        /// <summary>
        /// The body is empty. Unlike the AWS SDK for Unity, nothing is attached to the given
        /// object.
        /// </summary>
        public static void AttachToGameObject(GameObject gameObject)
        {
        }
    }

    public static class AWSConfigs
    {
        public enum HttpClientOption { UnityWebRequest }

        public static HttpClientOption HttpClient { get; set; }
    }

    public class RegionEndpoint
    {
        public string SystemName { get; private set; }

        private RegionEndpoint(string systemName)
        {
            SystemName = systemName;
        }

        public static RegionEndpoint GetBySystemName(string systemName)
        {
            return new RegionEndpoint(systemName);
        }
    }
}

namespace Amazon.Runtime
{
    public abstract class AWSCredentials
    {
    }

    public class AmazonServiceResult<TRequest, TResponse>
    {
        public TRequest Request { get; private set; }
        public TResponse Response { get; private set; }
        public Exception Exception { get; private set; }

        public AmazonServiceResult(TRequest request, TResponse response, Exception exception)
        {
            Request = request;
            Response = response;
            Exception = exception;
        }
    }

    public delegate void AmazonServiceCallback<TRequest, TResponse>(AmazonServiceResult<TRequest, TResponse> responseObject);
}

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : Amazon.Runtime.AWSCredentials
    {
        /// <summary>
        /// Both arguments are ignored. Unlike the SDK's class, no credentials are ever fetched from
        /// Cognito.
        /// </summary>
        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
        {
        }
    }
}
