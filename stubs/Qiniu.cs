// Stand-in for the Qiniu cloud storage SDK (no package is served here). The upload token, Base64URLSafe,
// Mac and PutPolicy are computed for real; the storage itself is a local folder: UploadManager.uploadFile
// copies the file into <temp>/qiniu/<bucket>/<key> and tells its completion handler whether that worked,
// and Pfop.Do appends the processing request to <temp>/qiniu/<bucket>/pfop.log and returns its id, or
// throws when the bucket has no object of that key.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Qiniu.Util
{
    public static class Base64URLSafe
    {
        public static string Encode(string text)
        {
            return Encode(Encoding.UTF8.GetBytes(text));
        }

        public static string Encode(byte[] data)
        {
            return Convert.ToBase64String(data).Replace('+', '-').Replace('/', '_');
        }

        public static string Decode(string text)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(text.Replace('-', '+').Replace('_', '/')));
        }
    }

    public class Mac
    {
        public string AccessKey;
        public string SecretKey;

        public Mac(string accessKey, string secretKey)
        {
            AccessKey = accessKey;
            SecretKey = secretKey;
        }

        // accessKey:base64url(hmac-sha1(secretKey, data)):data
        public string SignWithData(string data)
        {
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(SecretKey)))
            {
                return AccessKey + ":" + Base64URLSafe.Encode(hmac.ComputeHash(Encoding.UTF8.GetBytes(data))) + ":" + data;
            }
        }
    }

    public class PutPolicy
    {
        public string Scope;
        public long Deadline;

        public void SetExpires(int seconds)
        {
            Deadline = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + seconds;
        }

        public string ToJsonString()
        {
            return "{\"scope\":\"" + Scope.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\",\"deadline\":" + Deadline + "}";
        }
    }

    public static class Auth
    {
        public static string createUploadToken(PutPolicy putPolicy, Mac mac)
        {
            return mac.SignWithData(Base64URLSafe.Encode(putPolicy.ToJsonString()));
        }
    }
}

namespace Qiniu.Conf
{
    public static class Config
    {
        public static string ACCESS_KEY = "";
        public static string SECRET_KEY = "";
    }
}

namespace Qiniu.Storage
{
    // The upload's outcome: status 200 when the file is stored.
    public class ResponseInfo
    {
        public int StatusCode;

        public bool isOk()
        {
            return StatusCode == 200;
        }
    }

    public delegate void UpCompletionHandler(string key, ResponseInfo respInfo);

    public class UploadManager
    {
        // The bucket is the token's scope (before any ":key"); an expired or malformed token is refused.
        // A failure is not thrown: the completion handler gets a status other than 200.
        public void uploadFile(string localFile, string saveKey, string token, object uploadOptions, UpCompletionHandler completionHandler)
        {
            ResponseInfo info = new ResponseInfo { StatusCode = 200 };
            try
            {
                string policy = Qiniu.Util.Base64URLSafe.Decode(token.Split(':')[2]);
                long deadline = long.Parse(Regex.Match(policy, "\"deadline\":(\\d+)").Groups[1].Value);
                if (deadline < DateTimeOffset.UtcNow.ToUnixTimeSeconds())
                {
                    throw new InvalidOperationException("expired upload token");
                }
                string bucket = Regex.Match(policy, "\"scope\":\"([^\":]*)").Groups[1].Value;
                string target = Path.Combine(Path.GetTempPath(), "qiniu", bucket, saveKey.TrimStart('/'));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(localFile, target, true);
            }
            catch (Exception)
            {
                info.StatusCode = 400;
            }
            if (completionHandler != null)
            {
                completionHandler(saveKey, info);
            }
        }
    }
}

namespace Qiniu.RS
{
    public class EntryPath
    {
        public string Bucket;
        public string Key;

        public EntryPath(string bucket, string key)
        {
            Bucket = bucket;
            Key = key;
        }
    }

    public class Pfop
    {
        // One line per request: id, key, fops (";"-joined), pipeline, notify address, force.
        public string Do(EntryPath entry, string[] fops, Uri notifyURL, string pipeline, int force)
        {
            string id = Guid.NewGuid().ToString("N");
            string dir = Path.Combine(Path.GetTempPath(), "qiniu", entry.Bucket);
            if (!File.Exists(Path.Combine(dir, entry.Key)))
            {
                throw new InvalidOperationException("no such file: " + entry.Key);
            }
            File.AppendAllText(Path.Combine(dir, "pfop.log"), id + "\t" + entry.Key + "\t" + string.Join(";", fops) + "\t" + pipeline + "\t" + notifyURL + "\t" + force + "\n");
            return id;
        }
    }
}
