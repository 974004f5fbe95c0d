using System;
using System.IO;
using Xunit;

/// <summary>The licence check the start runs before anything else: it refuses this machine.</summary>
public class LicenceTests : IDisposable
{
    private readonly string configHome = Path.Combine(Path.GetTempPath(), "licence-" + Guid.NewGuid().ToString("N"));
    private readonly string savedConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    public LicenceTests()
    {
        Directory.CreateDirectory(configHome);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", savedConfigHome);
        Directory.Delete(configHome, true);
    }

    [Fact]
    public void WithNoLicenceTheProgramMayNotRunAndSaysWhy()
    {
        LicenseManager manager = LicenseManager.GetInstance();
        Assert.False(manager.CanRun(out bool showMessage));
        Assert.True(showMessage);
        Assert.Equal("No licence is activated on this computer.", manager.GetLastError());
    }

    [Fact]
    public void AStoredLicenceWhoseCodeWasNotIssuedHereIsRefused()
    {
        LicenseInfo license = new LicenseInfo();
        license.SetUserName("someone@example.com");
        license.SetLicenseNumber("12345");
        license.SetActivationCode("0000-0000-FFFF-0000-0000-0000-0000");
        license.SaveLicenseFile();
        Assert.StartsWith(configHome, LicenseInfo.GetLicenseFilePath());

        LicenseManager manager = LicenseManager.GetInstance();
        Assert.False(manager.CanRun(out bool showMessage));
        Assert.True(showMessage);
        Assert.Equal("The activation code was not issued for this installation.", manager.GetLastError());
    }
}
