using System;
using System.Security.Cryptography;
using System.Text;
using Client.Windows.TwoFactorAuthentication;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.DataSources
{
    /// <summary>The second factor a data source asks for before its entries are loaded.</summary>
    [Collection("Program")]
    public class TwoFactorTests
    {
        // Loading the entries asks for the code: the window refuses a wrong code (and asks again) and takes the code of the secret.
        [Fact]
        public void GoogleAuthenticatorCodeOfTheSecretIsAcceptedAndAWrongOneRefused()
        {
            // The secret is the 20 ASCII bytes the Key below encodes, so this code matches the one
            // the window should accept at the current 30 s step.
            string code = Totp(Encoding.ASCII.GetBytes("12345678901234567890"), DateTime.UtcNow);
            // Adding 500000 mod 1000000 always gives a different six-digit code, e.g. "123456"
            // becomes "623456" and "700001" becomes "200001"; D6 keeps the leading zeros.
            string[] typed = { ((int.Parse(code) + 500000) % 1000000).ToString("D6"), code };
            BaseConnectionDataSource dataSource = ConnectionManager.DataSource;
            dataSource.TwoFactorInfo = new TwoFactorInfo { AuthenticationType = TwoFactorAuthenticationType.GoogleAuthenticator, Key = "GEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQ" }; // Base32 of the secret
            int asked = 0;
            // Cleared so the error message checked below can only come from this refresh.
            ProgramState.Calls.Clear();
            try
            {
                ProgramState.AnswerWindows(window =>
                {
                    if (!(window is GoogleAuthenticatorLoginWindow login))
                        return;
                    // The first prompt gets the wrong code and the second the right one. Any
                    // further prompt gets Cancel, so a loop that keeps asking ends instead of
                    // hanging.
                    login.Key = asked < typed.Length ? typed[asked] : string.Empty;
                    // The increment happens after the comparison, so asked counts every prompt
                    // shown, including a cancelled one.
                    login.Respond(asked++ < typed.Length ? Gtk.ResponseType.Ok : Gtk.ResponseType.Cancel);
                }, () => ConnectionManager.RefreshConnections());
            }
            finally
            {
                // The data source is shared by the "Program" collection; without this reset, later
                // tests would be asked for a code on every refresh.
                dataSource.TwoFactorInfo = null;
            }

            Assert.True(ConnectionManager.IsReady);
            Assert.Equal(2, asked);
            // The refused first code must have shown this message, not just been asked again
            // silently.
            Assert.Contains(ProgramState.Calls, c => c.MethodName == "ShowErrorMessage" && (string)c.Args[0] == MsgResources.UnableToValidateYourGoogleAuthenticator);
        }

        // RFC 6238 (TOTP, HMAC-SHA1, 30 s steps, 6 digits), dynamic truncation as in RFC 4226.
        private static string Totp(byte[] secret, DateTime utc)
        {
            // Seconds since 1970 divided by 30 with integer division, e.g. 89 s gives counter 2.
            byte[] counter = BitConverter.GetBytes((long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds / 30);
            // RFC 4226 hashes the counter big-endian; this reverses the little-endian bytes
            // BitConverter gives.
            Array.Reverse(counter);
            byte[] hash = new HMACSHA1(secret).ComputeHash(counter);
            // The low nibble of the last byte, 0..15, so offset + 3 is at most 18 and stays inside
            // the 20-byte SHA-1 hash.
            int offset = hash[hash.Length - 1] & 0xf;
            // Masking the top byte with 0x7f clears the sign bit, so binary is never negative and
            // the remainder below is 0..999999.
            int binary = (hash[offset] & 0x7f) << 24 | hash[offset + 1] << 16 | hash[offset + 2] << 8 | hash[offset + 3];
            return (binary % 1000000).ToString("D6");
        }
    }
}
