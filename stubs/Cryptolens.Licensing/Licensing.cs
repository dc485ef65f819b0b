// Stand-in for the licensing client package (namespaces SKM.V3, SKM.V3.Methods, SKM.V3.Models),
// which can't be had here. Only the members that the add-in calls. Key.Activate stands in for the
// licence server and refuses every request; LicenseKey.LoadFromString really checks the saved
// licence's RSA signature against the public key it is given.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using SKM.V3.Models;

namespace SKM.V3
{
    public class LicenseKey
    {
        public string? Key { get; set; }
        public DateTime Expires { get; set; }

        /// <summary>The signed text this licence was loaded from.</summary>
        private string? _signed;

        /// <summary>Saved form: base64 of the JSON body, a dot, base64 of the body's RSA signature.</summary>
        public string SaveAsString()
            => _signed ?? Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(new { Key, Expires })) + ".";

        /// <summary>Null when the text is malformed or its signature does not verify with the key.</summary>
        public LicenseKey? LoadFromString(string rsaPublicKeyXml, string licenseString)
        {
            try
            {
                var parts = licenseString.Trim().Split('.');
                if (parts.Length != 2) return null;
                var body = Convert.FromBase64String(parts[0]);
                using var rsa = RSA.Create();
                rsa.FromXmlString(rsaPublicKeyXml);
                if (!rsa.VerifyData(body, Convert.FromBase64String(parts[1]),
                        HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                    return null;
                var saved = JsonSerializer.Deserialize<LicenseKey>(body);
                if (saved == null) return null;
                Key = saved.Key;
                Expires = saved.Expires;
                _signed = licenseString.Trim();
                return this;
            }
            catch
            {
                return null;
            }
        }
    }
}

namespace SKM.V3.Models
{
    public enum ResultType { Success, Error }

    public class ActivateModel
    {
        public string? Key { get; set; }
        public int ProductId { get; set; }
        public bool Sign { get; set; }
        public string? MachineCode { get; set; }
    }

    public class KeyInfoResult
    {
        public ResultType Result { get; set; }
        public string? Message { get; set; }
        public LicenseKey? LicenseKey { get; set; }
    }
}

namespace SKM.V3.Methods
{
    public static class Key
    {
        /// <summary>The licence server's stand-in: every request is refused, with no network call.</summary>
        public static KeyInfoResult Activate(string token, ActivateModel parameters)
            => new KeyInfoResult
            {
                Result = ResultType.Error,
                Message = $"Licence server stand-in: key '{parameters.Key}' for product {parameters.ProductId} " +
                          $"on machine {parameters.MachineCode} refused.",
            };
    }

    public static class Helpers
    {
        /// <summary>A hash of this machine's identity (machine, user and OS names).</summary>
        public static string GetMachineCodePI(int v)
        {
            var identity = $"{Environment.MachineName}|{Environment.UserName}|{Environment.OSVersion}|{v}";
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(identity)));
        }
    }
}
