/*
 * Defines the asynchronous S3 storage contract. Init supplies the client that every other call
 * uses. Each operation returns at once and reports its outcome only through the callbacks it is
 * given: uploads report progress and then success or failure, while get, list and delete pass one
 * result to onFinish.
 */
using Baidu.APPFramework.Protocol;
using System;
using System.Collections.Generic;
using System.IO;
using Amazon.S3;
using Amazon.S3.Model;

namespace Baidu.StorageAws.Protocol
{

    /// <summary>
    /// Uses the same two strings as the ServiceProvider attribute on StorageManagerAwsFetcher.
    /// </summary>
    [Baidu.APPFramework.Core.ServiceReference("StorageAws", "Aws")]
    public interface IStorageManagerAws : IService
    {
        /// <summary>
        /// 初始化
        /// </summary>
        void Init(IAmazonS3 client);
        /// <summary>
        /// 释放
        /// </summary>
        void Dispose();

        /// <summary>
        /// 上传
        /// </summary>
        /// <param name="keyName">文件名</param>
        /// <param name="bucketName">bucketname</param>
        /// <param name="filePath">文件路径</param>
        /// <param name="contentType">文件类型</param>
        /// <param name="onProgress">进度回调</param>
        /// <param name="onSuccess">成功回调</param>
        /// <param name="onFail">失败回调</param>
        void UploadObjectByFilePath( string bucketName, string keyName,   string filePath, string contentType, string metaDataName, string metaDataValue, Action<float> onProgress, Action<string> onSuccess, Action<string> onFail);
        void UploadObjectByStream(string bucketName, string keyName, Stream stream, string contentType,string metaDataName,string metaDataValue, Action<float> onProgress, Action<string> onSuccess,Action<string> onFail);
        void GetObject(string bucketName, string keyName, Action<GetObjectResponse> onFinish);
        /// <summary>
        /// maxKeys limits how many keys each request fetches, not how many are returned, because
        /// the implementation keeps paging until the listing is complete.
        /// </summary>
        void ListObject(string bucketName, int maxKeys, Action<List<S3Object>> onFinish);
        void DeleteObject(string bucketName, string keyName, Action<DeleteObjectResponse> onFinish);


    }
}
