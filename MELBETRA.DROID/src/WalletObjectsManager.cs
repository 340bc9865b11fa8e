/*
 * Produces a signed token that saves an agreement's card as a loyalty object. CreateLoyaltyObject
 * runs CreateJWT on a pool thread and turns a cancellation into a cancelled task; CreateJWT reads
 * the key path, builds the header and claims as anonymous objects, serializes and
 * base64url-encodes them, then signs "header.claims" with the PEM key and appends the signature.
 * Every failure inside becomes an empty string, so callers test for "" rather than catch.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MELBETRA.PortableLibrary;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Builds the "save to Android Pay" JWT: the loyalty object of the agreement's maintenance
    /// card, signed RS256 with the issuer's key, a PEM file named by the setting
    /// MELBETRA_WALLET_KEY.
    /// </summary>
    public static class WalletObjectsManager
    {
        #region Data

        /// <summary>
        /// Both object ids below start with this issuer value followed by a dot.
        /// </summary>
        private const string ISSUER_ID = "3166609323253643082";
        private const string LOYALTY_CLASS_ID = "01_PPMCARDCLASS";
        private const string ISSUER_ACCOUNT = "wallet-issuer@melbetra.example";

        #endregion

        #region Methods

        /// <summary>
        /// Returns "" with no key or on any failure. A cancelled call ends as a cancelled task.
        /// </summary>
        public static Task<string> CreateLoyaltyObject(Agreement agreement, CancellationTokenSource cancellationTokenSource)
        {
            // The token is read once here; the same token both guards the task's start and is
            // checked after the work.
            CancellationToken token = cancellationTokenSource.Token;
            // If the token is already cancelled, Task.Run never runs the body and the task is
            // cancelled at once.
            return Task.Run(() =>
            {
                string jwt = CreateJWT(agreement);
                // CreateJWT cannot be interrupted, so a cancellation during signing is noticed
                // only here; throwing with the task's own token makes the task end as Canceled,
                // not Faulted.
                token.ThrowIfCancellationRequested();
                return jwt;
            }, token);
        }

        private static string CreateJWT(Agreement agreement)
        {
            string keyPath = Environment.GetEnvironmentVariable("MELBETRA_WALLET_KEY");
            // An unset or empty setting returns "" without touching the agreement at all.
            if (string.IsNullOrEmpty(keyPath))
            {
                return string.Empty;
            }

            // Any failure below, such as a null Contract or Customer, an unreadable file or a bad
            // PEM, ends as "".
            try
            {
                string cardNumber = agreement.Contract.SRPCardNumber;
                var header = new { alg = "RS256", typ = "JWT" };
                var claims = new
                {
                    iss = ISSUER_ACCOUNT,
                    aud = "google",
                    typ = "savetoandroidpay",
                    iat = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    origins = new string[0],
                    payload = new
                    {
                        loyaltyObjects = new[]
                        {
                            new
                            {
                                // For card number "ABC123" the id is the issuer value, a dot, then
                                // "ABC123"; the card number is also the account id and the QR code
                                // value.
                                id = ISSUER_ID + "." + cardNumber,
                                classId = ISSUER_ID + "." + LOYALTY_CLASS_ID,
                                state = "active",
                                accountId = cardNumber,
                                accountName = agreement.Customer.FullName.Trim(),
                                barcode = new { type = "qrCode", value = cardNumber }
                            }
                        }
                    }
                };
                // Header and claims are each serialized to UTF-8 JSON, base64url-encoded and
                // joined by a dot; this exact text is what gets signed.
                string content = Base64Url(JsonSerializer.SerializeToUtf8Bytes(header)) + "." + Base64Url(JsonSerializer.SerializeToUtf8Bytes(claims));

                using (RSA rsa = RSA.Create())
                {
                    // ImportFromPem takes the whole file text and finds the key block in it.
                    rsa.ImportFromPem(File.ReadAllText(keyPath));
                    // The signed text holds only base64url characters and dots, so ASCII encoding
                    // loses nothing; RS256 means SHA-256 with PKCS#1 v1.5 padding, as used here.
                    byte[] signature = rsa.SignData(Encoding.ASCII.GetBytes(content), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    return content + "." + Base64Url(signature);
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Base64url: standard base64 with padding removed and '+' and '/' swapped for '-' and '_'.
        /// </summary>
        private static string Base64Url(byte[] bytes)
        {
            // For bytes FB FF, base64 gives "+/8=", which becomes "-_8".
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        #endregion
    }
}
