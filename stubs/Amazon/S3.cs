// Replacement for the AWS SDK's S3 client: a folder-backed store, the folder named by DM_S3_FOLDER, one sub-folder per bucket.
using System;
using System.Collections.Generic;
using System.IO;
using Amazon.Runtime;
using Amazon.S3.Model;

namespace Amazon.S3
{
    public interface IAmazonS3
    {
        void ListObjectsAsync(ListObjectsRequest request, AmazonServiceCallback<ListObjectsRequest, ListObjectsResponse> callback);
        void GetObjectAsync(string bucketName, string key, AmazonServiceCallback<GetObjectRequest, GetObjectResponse> callback);
    }

    // Answers synchronously: the callback runs before the call returns.
    public class AmazonS3Client : IAmazonS3
    {
        /// <summary>
        /// Credentials and region are ignored here; the real client signs each request with them
        /// and sends it to that region.
        /// </summary>
        public AmazonS3Client(AWSCredentials credentials, RegionEndpoint region)
        {
        }

        public void ListObjectsAsync(ListObjectsRequest request, AmazonServiceCallback<ListObjectsRequest, ListObjectsResponse> callback)
        {
            ListObjectsResponse response;
            Exception error = null;
            try
            {
                string bucket = BucketFolder(request.BucketName);
                response = new ListObjectsResponse();
                List<string> keys = new List<string>();
                // Every key comes back in one response, while real S3 returns at most 1000 keys
                // per call and marks the rest as truncated.
                foreach (string file in Directory.GetFiles(bucket, "*", SearchOption.AllDirectories))
                {
                    keys.Add(Path.GetRelativePath(bucket, file).Replace(Path.DirectorySeparatorChar, '/'));
                }
                keys.Sort(StringComparer.Ordinal);
                foreach (string key in keys)
                {
                    S3Object obj = new S3Object();
                    obj.Key = key;
                    response.S3Objects.Add(obj);
                }
            }
            catch (Exception ex)
            {
                response = null;
                error = ex;
            }
            callback(new AmazonServiceResult<ListObjectsRequest, ListObjectsResponse>(request, response, error));
        }

        public void GetObjectAsync(string bucketName, string key, AmazonServiceCallback<GetObjectRequest, GetObjectResponse> callback)
        {
            GetObjectRequest request = new GetObjectRequest();
            request.BucketName = bucketName;
            request.Key = key;
            GetObjectResponse response;
            Exception error = null;
            try
            {
                string bucket = BucketFolder(bucketName);
                string path = string.IsNullOrEmpty(key) ? null : Path.GetFullPath(Path.Combine(bucket, key));
                // only the keys ListObjectsAsync lists: no "..", no rooted or backslash paths
                if (path == null || Path.GetRelativePath(bucket, path).Replace(Path.DirectorySeparatorChar, '/') != key || !File.Exists(path))
                {
                    // This is a plain Exception with the code in its message; the real client
                    // reports an AmazonS3Exception carrying an ErrorCode.
                    throw new Exception("NoSuchKey: The specified key does not exist: " + key);
                }
                response = new GetObjectResponse();
                response.ResponseStream = new MemoryStream(File.ReadAllBytes(path));
            }
            catch (Exception ex)
            {
                response = null;
                error = ex;
            }
            callback(new AmazonServiceResult<GetObjectRequest, GetObjectResponse>(request, response, error));
        }

        private static string BucketFolder(string bucketName)
        {
            string root = Environment.GetEnvironmentVariable("DM_S3_FOLDER");
            if (string.IsNullOrEmpty(root))
            {
                throw new Exception("Unable to reach the S3 service (DM_S3_FOLDER is not set)");
            }
            if (string.IsNullOrEmpty(bucketName) || bucketName.IndexOfAny(new char[] { '/', '\\' }) >= 0 || bucketName == "." || bucketName == "..")
            {
                throw new Exception("NoSuchBucket: The specified bucket does not exist: " + bucketName);
            }
            string bucket = Path.GetFullPath(Path.Combine(root, bucketName));
            if (!Directory.Exists(bucket))
            {
                throw new Exception("NoSuchBucket: The specified bucket does not exist: " + bucketName);
            }
            return bucket;
        }
    }
}

namespace Amazon.S3.Model
{
    public class ListObjectsRequest
    {
        public string BucketName { get; set; }
    }

    public class ListObjectsResponse
    {
        public List<S3Object> S3Objects { get; set; } = new List<S3Object>();
    }

    public class S3Object
    {
        public string Key { get; set; }
    }

    public class GetObjectRequest
    {
        public string BucketName { get; set; }
        public string Key { get; set; }
    }

    public class GetObjectResponse
    {
        public Stream ResponseStream { get; set; }
    }
}
