/*
 * These tests check the licence service and the localizer. The licence tests point the
 * application-data folder at a new temporary folder for each instance and set French first, so
 * messages can be compared with Localizer.Get. They check blank keys, refusals, the saved key read
 * at startup, and offline checks of a signed licence file. The localizer tests switch languages
 * back and forth and look up an unknown key.
 */
using System.Security.Cryptography;
using System.Text;
using DorvaVan.Services;

// The event manager and the localizer are static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorvaVan.Tests;

/// <summary>
/// The licence files live under the user's application-data folder, which on Linux follows
/// XDG_CONFIG_HOME: each test points it at a new temporary folder, never the real one.
/// </summary>
public class LicenseTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own empty folder.
    /// </summary>
    private readonly string _home = Directory.CreateTempSubdirectory("dorvavan-").FullName;
    private readonly string _licenceDir;

    public LicenseTests()
    {
        // This must be set before the folder path is resolved on the next line.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _home);
        _licenceDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZALDATRO", "DorvaVan");
        // This stops the run if the licence folder would resolve outside the temporary home.
        Assert.StartsWith(_home, _licenceDir);
        Localizer.SetLanguage("fr");
    }

    /// <summary>
    /// The whole temporary home is removed, along with any licence files a test wrote.
    /// </summary>
    public void Dispose() => Directory.Delete(_home, recursive: true);

    [Fact]
    public void Validate_refuses_a_blank_key_before_asking_the_server()
    {
        Assert.False(LicenseService.Validate("   ", out var message));
        Assert.Equal(Localizer.Get("Lic_EmptyKey"), message);
    }

    [Fact]
    public void Validate_gives_the_servers_refusal_and_saves_nothing()
    {
        // The padded, lower-case key comes back in the message as 'ABCD-1234', proving it was
        // normalised before use.
        Assert.False(LicenseService.Validate("  abcd-1234 ", out var message));
        // The key is trimmed and upper-cased before it is sent.
        Assert.Contains("'ABCD-1234'", message);
        // A refused key leaves the licence folder uncreated.
        Assert.False(Directory.Exists(_licenceDir));
    }

    [Fact]
    public void CheckOnStartup_without_a_saved_key_fails_silently()
    {
        Assert.False(LicenseService.CheckOnStartup(out var savedKey, out var message));
        // With no key file, both outputs are empty strings rather than null.
        Assert.Equal(string.Empty, savedKey);
        Assert.Equal(string.Empty, message);
    }

    [Fact]
    public void CheckOnStartup_validates_the_saved_key_with_the_server()
    {
        Directory.CreateDirectory(_licenceDir);
        // The trailing newline shows that the saved key is trimmed when it is read back.
        File.WriteAllText(Path.Combine(_licenceDir, "license.key"), "KEY-0042\n");

        Assert.False(LicenseService.CheckOnStartup(out var savedKey, out var message));
        Assert.Equal("KEY-0042", savedKey);
        Assert.Contains("'KEY-0042'", message);
    }

    [Fact]
    public void ValidateOffline_without_a_licence_file_asks_for_a_connection()
    {
        Assert.False(LicenseService.ValidateOffline("KEY-0042", out var message));
        Assert.Equal(Localizer.Get("Lic_NoInternet"), message);
    }

    [Fact]
    public void ValidateOffline_refuses_a_licence_signed_by_another_key()
    {
        // A well-formed licence for this very key, but signed with a key of the test's own.
        var body = Encoding.UTF8.GetBytes("{\"Key\":\"KEY-0042\",\"Expires\":\"2099-01-01T00:00:00Z\"}");
        // A fresh 2048-bit key pair that the service does not hold, so verification with its own
        // key fails.
        using var rsa = RSA.Create(2048);
        var signature = rsa.SignData(body, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        Directory.CreateDirectory(_licenceDir);
        // The file holds the Base64 body and the Base64 signature joined by a dot.
        File.WriteAllText(Path.Combine(_licenceDir, "license.lic"),
            Convert.ToBase64String(body) + "." + Convert.ToBase64String(signature));

        Assert.False(LicenseService.ValidateOffline("KEY-0042", out var message));
        Assert.Equal(Localizer.Get("Lic_Corrupted"), message);
    }
}

/// <summary>
/// The localizer is static, so each test sets its language first instead of relying on order.
/// </summary>
public class LocalizerTests
{
    [Fact]
    public void Toggle_switches_between_french_and_english()
    {
        Localizer.SetLanguage("fr");
        Assert.Equal("Tout", Localizer.Get("Btn_All"));

        Localizer.Toggle();
        Assert.Equal("en", Localizer.CurrentLanguage);
        Assert.Equal("All", Localizer.Get("Btn_All"));

        Localizer.Toggle();
        Assert.Equal("fr", Localizer.CurrentLanguage);
        Assert.Equal("Tout", Localizer.Get("Btn_All"));
    }

    [Fact]
    public void An_unknown_key_comes_back_as_itself()
    {
        Localizer.SetLanguage("en");
        // A missing key is returned unchanged instead of throwing.
        Assert.Equal("No_Such_Key", Localizer.Get("No_Such_Key"));
    }
}
