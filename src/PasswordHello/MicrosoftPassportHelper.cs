namespace PasswordHello.Services;

/// <summary>
/// Windows Hello sign-in. The platform's key credential service is not on this system, so Hello is
/// reported as not available and no key can be made: the sign-in gate stays closed.
/// </summary>
public static class MicrosoftPassportHelper
{
    public static Task<bool> MicrosoftPassportAvailableCheckAsync()
    {
        return Task.FromResult(false);
    }

    public static async Task<bool> CreatePassportKeyAsync()
    {
        return await MicrosoftPassportAvailableCheckAsync();
    }
}
