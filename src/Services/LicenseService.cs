/*
 * Activates a license key against the SKM licensing server and falls back to a signed license file
 * cached on disk when the server cannot be reached in time. A successful online activation saves
 * both the key and the signed license in a per-user application-data folder, and the offline check
 * and the startup check read those files back. Each outcome is returned as a bool plus a localized
 * message from Localizer, and file and network failures are caught and turned into a message
 * rather than thrown.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using SKM.V3;
using SKM.V3.Methods;
using SKM.V3.Models;

namespace DorvaVan.Services
{
    public static class LicenseService
    {
        internal const string TOKEN      = "YOUR_CRYPTOLENS_ACCESS_TOKEN";
        internal const int    PRODUCT_ID = 0;
        internal const string RSA_PUB_KEY = "<RSAKeyValue><Modulus>m0IRuPYpVh7+E0bXGTLAuvaJ8oKe9h/2MBjz/+MO6joqiW6inPeB2BBhKzyYiR6mvD73foZ1X5qjXyxyRj8jANVppO/+0f8pq3vbvFiE8E1oDcdB9nZ2NeDVxNGi7IxLN+sWK8uSpf7eiI/fnwPelJOcPZj78/5mZcoe0JiXKxHg0B9NIjRtSOLm5Oz5IZzMm/LMh9rUjE9R4AUZYJvtXauu7bxoTXEHphdtVGNLM20IThpepgIxY0UnjrZ9fuDDr3YJZJXHnPrSFTjwUSzzFOlLLsLhsJiC8VqNkqEqal3piUG0fM1D3r9dqJQTcC/0RxWkGXwm5hHxlvI9IJkoiQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        private const int NETWORK_TIMEOUT_MS = 15_000;

        private static string AppDataDir => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "ZALDATRO", "DorvaVan");
        private static string KeyFile => Path.Combine(AppDataDir, "license.key");
        private static string LicFile => Path.Combine(AppDataDir, "license.lic");

        public static bool Validate(string licenseKey, out string message)
        {
            // Keys are compared in upper case, so input is trimmed and upper-cased before any
            // check, and a null key becomes empty and is rejected.
            licenseKey = (licenseKey ?? string.Empty).Trim().ToUpper();
            if (string.IsNullOrEmpty(licenseKey))
            { message = Localizer.Get("Lic_EmptyKey"); return false; }
            // Allows TLS 1.2 and 1.3 for the activation request; if the runtime refuses this
            // setting, the error is ignored and the call goes ahead with the existing protocols.
            try { System.Net.ServicePointManager.SecurityProtocol =
                    System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls13; }
            catch { }

            SKM.V3.Models.KeyInfoResult? apiResult = null;
            Exception? networkEx = null;
            // Activation runs on a worker so that the wait below can be bounded. The worker writes
            // either apiResult or networkEx, and both are read only after the wait.
            var apiTask = Task.Run(() =>
            {
                try
                {
                    apiResult = Key.Activate(TOKEN, new ActivateModel
                    {
                        Key = licenseKey, ProductId = PRODUCT_ID, Sign = true,
                        MachineCode = Helpers.GetMachineCodePI(2),
                    });
                }
                catch (Exception ex) { networkEx = ex; }
            });
            // If the call has not finished after 15 seconds, threw, or returned nothing, control
            // passes to ValidateOffline with the normalized key, so a cached license still works
            // when the server is unreachable.
            bool finished = apiTask.Wait(NETWORK_TIMEOUT_MS);
            if (!finished || networkEx != null || apiResult == null)
                return ValidateOffline(licenseKey, out message);

            // A rejection from the server is final and does not fall back to the cached file.
            if (apiResult.Result == ResultType.Error)
            { message = apiResult.Message ?? Localizer.Get("Lic_Invalid"); return false; }

            var license = apiResult.LicenseKey!;
            if (license.Expires < DateTime.UtcNow)
            { message = string.Format(Localizer.Get("Lic_Expired"), license.Expires); return false; }

            // A failure to save the files is ignored. Activation still succeeds, but a later
            // offline check then finds no cached license.
            try
            {
                EnsureDir();
                File.WriteAllText(KeyFile, licenseKey);
                File.WriteAllText(LicFile, license.SaveAsString());
            }
            catch { }
            message = string.Format(Localizer.Get("Lic_Valid"), license.Expires);
            return true;
        }

        public static bool ValidateOffline(string licenseKey, out string message)
        {
            if (!File.Exists(LicFile))
            { message = Localizer.Get("Lic_NoInternet"); return false; }
            try
            {
                string content = File.ReadAllText(LicFile);
                var license    = new LicenseKey().LoadFromString(RSA_PUB_KEY, content);
                if (license == null)
                { message = Localizer.Get("Lic_Corrupted"); return false; }
                // An empty key skips this comparison, so any cached license whose signature loads
                // and whose date has not passed is accepted.
                if (!string.IsNullOrEmpty(licenseKey) && license.Key != licenseKey)
                { message = Localizer.Get("Lic_KeyMismatch"); return false; }
                if (license.Expires < DateTime.UtcNow)
                { message = string.Format(Localizer.Get("Lic_ExpiredOffline"), license.Expires); return false; }
                message = string.Format(Localizer.Get("Lic_ValidOffline"), license.Expires);
                return true;
            }
            catch { message = Localizer.Get("Lic_ReadError"); return false; }
        }

        /// <summary>
        /// Returns false with an empty message when no key was saved; otherwise it runs the full
        /// online-then-offline validation on the saved key.
        /// </summary>
        public static bool CheckOnStartup(out string savedKey, out string message)
        {
            savedKey = LoadSavedKey();
            if (string.IsNullOrEmpty(savedKey)) { message = string.Empty; return false; }
            return Validate(savedKey, out message);
        }
        public static string LoadSavedKey()
        {
            if (!File.Exists(KeyFile)) return string.Empty;
            try { return File.ReadAllText(KeyFile).Trim(); } catch { return string.Empty; }
        }
        private static void EnsureDir()
        { if (!Directory.Exists(AppDataDir)) Directory.CreateDirectory(AppDataDir); }
    }
}
