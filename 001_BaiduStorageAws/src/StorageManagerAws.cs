/*
 * Wraps an IAmazonS3 client set by Init and turns each S3 call into a fire-and-forget operation
 * with callbacks. Each public method forwards to a private async void worker, which builds the
 * request, awaits the SDK call inside try/catch and reports the result. Any exception is logged
 * through Unity and becomes onFail with its message, or a null passed to onFinish, so no error
 * reaches the caller. Init must run before any operation, because every worker reads the shared
 * client field.
 */
using System;
using Baidu.APPFramework.Core;
using Baidu.APPFramework.Protocol;
using Baidu.StorageAws.Protocol;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.Runtime;
using System.IO;
using UnityEngine;
namespace Baidu.StorageAws
{
    /// <summary>
    /// AmazonS3以及亚马逊对应服务器的存储类
    /// 直接继承IStorageManagerAws
    /// </summary>
    public class StorageManagerAws :IStorageManagerAws
    {
        /// <summary>
        /// Shared by every worker and null until Init runs; in that case each worker's SDK call
        /// throws inside its try block and the failure path runs.
        /// </summary>
        private IAmazonS3 client;
        public void Init(IAmazonS3 client)
        {
            this.client = client;
        }
        public void Dispose()
        {
            // Disposes the injected client itself, so neither this instance nor other holders of
            // that client should use it afterwards.
            client.Dispose();
        }

        public void UploadObjectByFilePath(string bucketName, string keyName, string filePath, string contentType, string metaDataName, string metaDataValue, Action<float> onProgress, Action<string> onSuccess, Action<string> onFail)
        {
            UploadObjectAsync(bucketName, keyName, filePath, contentType,metaDataName,metaDataValue, onProgress, onSuccess, onFail);
        }
        public void UploadObjectByStream(string bucketName, string keyName, Stream stream, string contentType, string metaDataName, string metaDataValue, Action<float> onProgress, Action<string> onSuccess, Action<string> onFail)
        {
            UploadObjectByStreamAsync(bucketName, keyName, stream, contentType, metaDataName, metaDataValue, onProgress, onSuccess, onFail);
        }

        /// <summary>
        /// Fire-and-forget: async void returns to the caller at the first await, so results arrive
        /// only through the callbacks. As in the file path variant, ContentType is set on the
        /// request here.
        /// </summary>
        private async void UploadObjectByStreamAsync(string bucketName, string keyName, Stream stream, string ContentType, string metaDataName, string metaDataValue, Action<float> onProgress, Action<string> onSuccess, Action<string> onFail)
        {
            try
            {
                var request = new PutObjectRequest
                {
                    BucketName = bucketName,
                    Key = keyName,
                    InputStream = stream,
                    ContentType = ContentType,
                };
                // Progress is the fraction sent so far, from 0 to 1: 512 of 2048 bytes gives 0.25.
                // onProgress, onSuccess and onFail are invoked without null checks, so callers
                // must supply all three.
                request.StreamTransferProgress = (sender, args) =>
                 {
                     float progress = (float)args.TransferredBytes / (float)args.TotalBytes;
                     onProgress.Invoke(progress);
                 };
                // Metadata is attached only when both name and value are non-empty, and each
                // upload carries at most one pair.
                if(!string.IsNullOrEmpty(metaDataName)&& !string.IsNullOrEmpty(metaDataValue))
                {
                    request.Metadata.Add(metaDataName,metaDataValue);

                }
                var responce = await client.PutObjectAsync(request);
                // Only HTTP 200 counts as success, and onSuccess receives an empty string. Any
                // other status reaches onFail as its enum name; for example, 204 becomes
                // "NoContent".
                if(responce.HttpStatusCode==System.Net.HttpStatusCode.OK)
                {
                    onSuccess.Invoke("");
                }
                else
                {
                    onFail.Invoke(responce.HttpStatusCode.ToString());
                }


            }
            catch (AmazonS3Exception ex)
            {
                // S3 service errors and all other exceptions take the same path: the message is
                // logged and passed to onFail, so callers cannot tell them apart by type.
                UnityEngine.Debug.LogError(ex.Message);
                onFail.Invoke(ex.Message);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex.Message);
                onFail.Invoke(ex.Message);
            }
        }
        /// <summary>
        /// The SDK reads the file at filePath itself. Otherwise the request, progress, metadata and
        /// status handling match the stream version step for step.
        /// </summary>
        private async void UploadObjectAsync(string bucketName, string keyName, string filePath, string ContentType, string metaDataName, string metaDataValue, Action<float> onProgress, Action<string> onSuccess, Action<string> onFail)
        {
            try
            {
                var request = new PutObjectRequest
                {
                    BucketName = bucketName,
                    Key = keyName,
                    FilePath = filePath,
                    ContentType = ContentType,
                };
                request.StreamTransferProgress = (sender, args) =>
                {
                    float progress = (float)args.TransferredBytes / (float)args.TotalBytes;
                    onProgress.Invoke(progress);
                };
                if (!string.IsNullOrEmpty(metaDataName) && !string.IsNullOrEmpty(metaDataValue))
                {
                    request.Metadata.Add(metaDataName, metaDataValue);

                }
                var responce = await client.PutObjectAsync(request);
                if (responce.HttpStatusCode == System.Net.HttpStatusCode.OK)
                {
                    onSuccess.Invoke("");
                }
                else
                {
                    onFail.Invoke(responce.HttpStatusCode.ToString());
                }


            }
            catch (AmazonS3Exception ex)
            {
                UnityEngine.Debug.LogError(ex.Message);
                onFail.Invoke(ex.Message);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex.Message);
                onFail.Invoke(ex.Message);
            }
        }
        public void GetObject(string bucketName, string keyName, Action<GetObjectResponse> onFinish)
        {
            GetObjectAsync(bucketName, keyName, onFinish);
        }
        /// <summary>
        /// The response goes to onFinish as it is, including its response stream, which nothing
        /// here reads or disposes. onFinish gets null when the request throws, for example for a
        /// key that does not exist.
        /// </summary>
        private async void GetObjectAsync(string bucketName, string keyName, Action<GetObjectResponse> onFinish)
        {
            try
            {
                var request = new GetObjectRequest
                {
                    BucketName = bucketName,
                    Key = keyName
                };
                var responce = await client.GetObjectAsync(request);
                onFinish?.Invoke(responce);

            }
            catch (AmazonS3Exception ex)
            {
                UnityEngine.Debug.LogError(ex.Message);
                onFinish?.Invoke(null);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex.Message);
                onFinish?.Invoke(null);
            }
        }

        public void ListObject(string bucketName, int maxKeys, Action<System.Collections.Generic.List<S3Object>> onFinish)
        {
            ListObjectAsync(bucketName, maxKeys, onFinish);
        }

        /// <summary>
        /// maxKeys caps each page, not the total. With 2500 objects and maxKeys 1000, the loop
        /// sends three requests returning 1000, 1000 and 500 keys, and onFinish receives all 2500.
        /// </summary>
        private async void ListObjectAsync(string bucketName, int maxKeys, Action<System.Collections.Generic.List<S3Object>> onFinish)
        {
            try
            {
                var request = new ListObjectsV2Request
                {
                    BucketName = bucketName,
                    MaxKeys=maxKeys
                };
                // Collects objects across pages so that onFinish runs once with the whole listing.
                // An empty bucket yields an empty list, but a failure on any page discards what
                // was gathered and yields null.
                var objs = new System.Collections.Generic.List<S3Object>();
                ListObjectsV2Response response;
                do
                {
                    response = await client.ListObjectsV2Async(request);
                    foreach (var item in response.S3Objects)
                    {
                        objs.Add(item);
                    }
                    // Carrying the token forward makes the next request resume after the last key
                    // returned; without it, the first page would be fetched again while
                    // IsTruncated stayed true.
                    request.ContinuationToken = response.NextContinuationToken;

                } while (response.IsTruncated);
                onFinish?.Invoke(objs);
                

            }
            catch (AmazonS3Exception ex)
            {
                // Unlike the other workers, this one logs the full exception text, stack trace
                // included.
                UnityEngine.Debug.LogError("S3 error occurred. Exception: " + ex.ToString());
                onFinish?.Invoke(null);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("Exception: " + ex.ToString());
                onFinish?.Invoke(null);
            }
        }

        public void DeleteObject(string bucketName, string keyName, Action<DeleteObjectResponse> onFinish)
        {
            DeleteObjectAsync(bucketName, keyName, onFinish);
        }
        /// <summary>
        /// Passes the SDK response to onFinish, or null if the call throws. The status code is not
        /// checked here, so interpreting it is left to the callback.
        /// </summary>
        private async void DeleteObjectAsync(string bucketName, string keyName, Action<DeleteObjectResponse> onFinish)
        {
            try
            {
                var request = new DeleteObjectRequest
                {
                    BucketName = bucketName,
                    Key = keyName
                };
                var responce = await client.DeleteObjectAsync(request);
                onFinish?.Invoke(responce);

            }
            catch (AmazonS3Exception ex)
            {
                UnityEngine.Debug.LogError(ex.Message);
                onFinish?.Invoke(null);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError(ex.Message);
                onFinish?.Invoke(null);
            }
        }
    }
}
