/*
 * Encrypts a file to a sibling .aes copy and posts that copy to a REST endpoint under the base
 * URI, together with a JSON request that carries the serial and a time-based token.
 * ProcessAndUpload runs EncryptFile, then BuildRequestToken, then PostFile, and reports success
 * only for HTTP 200. The base URI and version from the constructor are the only instance state.
 */
using NLog;
using RestSharp;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using System;

class RemoteFileUploader
{
    #region Class members
    private static NLog.Logger log = LogManager.GetCurrentClassLogger();
    private string _baseUri;
    private string _version;
    #endregion
    #region Ctors
    public RemoteFileUploader(string baseUri, string version)
    {
        _baseUri = baseUri;
        _version = version;
    }
    #endregion

    #region Public methods
    internal bool ProcessAndUpload(string filePath, string serial)
    {
        // The result is ignored, but the .aes file must exist before PostFile attaches it. A read
        // or write failure throws out of this method.
        EncryptFile(filePath);
        var jsonBody = JsonConvert.SerializeObject(new FileUploadRequest
        {
            Token = BuildRequestToken(serial),
            FileName = Path.GetFileName(filePath + ".aes"),
            SerialNumber = serial
        });
        // AddUrlSegment in PostFile fills {version`}`; for example, version 2.1 gives Add/2.1.
        var resource = "Add/{version}";
        IRestResponse result = PostFile(resource, jsonBody, filePath + ".aes");
        // Any status other than 200 counts as failure, including other 2xx codes.
        if (result.StatusCode != HttpStatusCode.OK)
        {
            log.Error(result);
            return false;
        }
        return true;
    }

    internal bool EncryptFile(string filePath)
    {
        {
            var secretKey = "<FILE_ENCRYPTION_KEY>";
            // The output keeps the full original name plus .aes in the same folder, so
            // C:\logs\a.txt becomes C:\logs\a.txt.aes, and File.WriteAllBytes overwrites any
            // existing copy.
            string directory = Path.GetDirectoryName(filePath),
            fileName = Path.GetFileName(filePath) + ".aes";
            var encrypted = FileCopier.Encrypt(File.ReadAllBytes(filePath), secretKey);
            File.WriteAllBytes(Path.Combine(directory, fileName), encrypted);
            return true;
        }
    }
    #endregion

    #region Private methods

    private RestSharp.IRestResponse PostFile(string resource, string jsonBody, string filePath)
    {
        var client = new RestClient(_baseUri);
        var request = new RestRequest(resource);
        request.AddUrlSegment("version", _version);
        request.Method = Method.POST;
        request.AddParameter("request", jsonBody);
        request.AddFile("file", filePath, null);
        return client.Execute(request);
    }
    internal string BuildRequestToken(string serial)
    {
        // The time part is the current UTC tick count minus this fixed constant, written in
        // decimal, so it changes on each call. The string Dbe;serial;ticks is then passed to
        // Encryptor.Encrypt.
        var baseDateTick = 635533848000000000;
        var elapsedTicks = (DateTime.UtcNow.Ticks - baseDateTick).ToString();
        string tokenString = $"Dbe;{serial};{elapsedTicks}";
        return Encryptor.Encrypt(tokenString);
    }
    #endregion
}
