/*
 * Turns the bundle version into the app-version header value, keeping its first two dot-separated
 * parts and appending 00.
 */
using System;

public class ZalnoviaBackend_RESTAPI_Helpers
{
    private const string AppVersionStringFormat = "{0}.{1}.00";
    private static string[] AppVersionSeparators = new string[] { "." };

    public static string GetSafeAppVersion()
    {
        string clientVersion = ZalnoviaCore.GetBundleVersion();
        // Empty pieces are dropped, so 1.4.7 gives 1.4.00, 1..2 gives 1.2.00, and a bare 3 throws.
        string[] appVersionParts = clientVersion.Split(AppVersionSeparators, StringSplitOptions.RemoveEmptyEntries);

        // Expected to return at least a two-part identifier (eg Major.Minor)
        if (appVersionParts.Length < 2) {
            throw new Exception("Invalid App Version set! ZalnoviaCore.GetBundleVersion() is expected to return at least a two-part identifier (eg Major.Minor)");
        }

        return String.Format(AppVersionStringFormat, appVersionParts[0], appVersionParts[1]);
    }
}
