/*
 * Holds one OTP account: the settings that are serialized to JSON, and the display state marked
 * JsonIgnore. GenerateCode decodes the Base32 Secret and picks a counter. The counter is the
 * stored Counter when OtpType is "hotp" and the current time step otherwise. It passes that
 * counter to ComputeHOTP, stores the result in CurrentCode and raises FormattedCode.
 * UpdateCountdown is called separately and refreshes RemainingSeconds and the values derived from
 * it. The constructor wires each command to a callback action that the owner assigns; while a
 * callback is null, its command does nothing.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json.Serialization;
using System.Windows.Input;
using bosxixi.Toolkit14;

namespace WhisperUI
{
    /// <summary>
    /// TOTP account item displayed in an OTP card.
    /// Contains the account info and a live-updating code.
    /// </summary>
    public class OTPAccountItem : ViewModelBase
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();
        public string Issuer { get; set; } = string.Empty;
        public string AccountName { get; set; } = string.Empty;
        public string Secret { get; set; } = string.Empty;
        public int Digits { get; set; } = 6;
        public int Period { get; set; } = 30;
        public string Algorithm { get; set; } = "SHA1";
        public long Counter { get; set; }
        public string OtpType { get; set; } = "totp";

        /// <summary>First letter of issuer for the initial circle.</summary>
        [JsonIgnore]
        public string Initial
        {
            get
            {
                if (string.IsNullOrEmpty(Issuer))
                    return "?";
                return Issuer.Substring(0, 1).ToUpperInvariant();
            }
        }

        /// <summary>Gradient color based on issuer name.</summary>
        [JsonIgnore]
        public string InitialColor
        {
            get
            {
                var colors = _colors;
                // The hash of the issuer picks one of the nine palette entries, and a null issuer
                // hashes as the empty string.
                int idx = Math.Abs((Issuer ?? "").GetHashCode()) % colors.Length;
                return colors[idx];
            }
        }

        /// <summary>Current OTP code (e.g. "154302").</summary>
        private string _currentCode = "------";
        public string CurrentCode
        {
            get => _currentCode;
            set => Set(nameof(CurrentCode), ref _currentCode, value);
        }

        /// <summary>Formatted with space: "154 302".</summary>
        [JsonIgnore]
        public string FormattedCode
        {
            get
            {
                // Codes shorter than four characters are returned unsplit. Longer ones split at
                // Length/2, so "154302" gives "154 302", "1234567" gives "123 4567" and "ERROR"
                // gives "ER ROR".
                if (string.IsNullOrEmpty(CurrentCode) || CurrentCode.Length < 4)
                    return CurrentCode;
                int half = CurrentCode.Length / 2;
                return CurrentCode.Substring(0, half) + " " + CurrentCode.Substring(half);
            }
        }

        /// <summary>Seconds remaining until code refreshes.</summary>
        private int _remainingSeconds = 30;
        [JsonIgnore]
        public int RemainingSeconds
        {
            get => _remainingSeconds;
            set => Set(nameof(RemainingSeconds), ref _remainingSeconds, value);
        }

        /// <summary>Progress ring value: RemainingSeconds / Period * 100.</summary>
        [JsonIgnore]
        public double RingProgress => (double)RemainingSeconds / Period * 100.0;

        /// <summary>Countdown text: "29" style (seconds only).</summary>
        [JsonIgnore]
        public string CountdownText => RemainingSeconds.ToString();

        /// <summary>Copied notification text.</summary>
        private string _copiedText = "";
        [JsonIgnore]
        public string CopiedText
        {
            get => _copiedText;
            set => Set(nameof(CopiedText), ref _copiedText, value);
        }

        /// <summary>Refreshes the countdown.</summary>
        public void UpdateCountdown()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // The result runs from 1 to Period and is never 0. For example, with Period 30 and now
            // % 30 == 1, it is 29, and RingProgress then reads 29/30*100 ≈ 96.7.
            int newRemaining = Period - (int)(now % Period);

            RemainingSeconds = newRemaining;

            // Raise RingProgress and CountdownText so their bindings re-evaluate.
            RaisePropertyChanged(nameof(RingProgress));
            RaisePropertyChanged(nameof(CountdownText));
        }

        /// <summary>
        /// Generate the current OTP code from the secret.
        /// </summary>
        public void GenerateCode()
        {
            try
            {
                var keyBytes = Base32Decode(Secret);
                // An empty key means the secret was blank or had no valid Base32 characters, so no
                // HMAC is attempted.
                if (keyBytes == null || keyBytes.Length == 0)
                {
                    CurrentCode = "ERROR";
                    RaisePropertyChanged(nameof(FormattedCode));
                    return;
                }

                long timeCounter = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / Period;
                long counter;
                // GenerateCode never increments Counter, so an HOTP account shows the same code
                // until Counter is changed elsewhere.
                if (OtpType == "hotp")
                {
                    counter = Counter;
                }
                else
                {
                    counter = timeCounter;
                }

                CurrentCode = ComputeHOTP(keyBytes, counter, Digits, Algorithm);
                RaisePropertyChanged(nameof(FormattedCode));
            }
            catch
            {
                // Any exception, including an HMAC failure, is shown as "ERROR" instead of
                // reaching the caller.
                CurrentCode = "ERROR";
                RaisePropertyChanged(nameof(FormattedCode));
            }
        }

        // ── HMAC-based OTP (RFC 4226 + RFC 6238) ──

        private static string ComputeHOTP(byte[] key, long counter, int digits, string algorithm)
        {
            // HOTP needs the counter as 8 big-endian bytes, so on little-endian machines the bytes
            // are reversed; counter 1 becomes 00 00 00 00 00 00 00 01.
            byte[] counterBytes = BitConverter.GetBytes(counter);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(counterBytes);

            using HMAC hmac = algorithm.ToUpperInvariant() switch
            {
                "SHA256" => new System.Security.Cryptography.HMACSHA256(key),
                "SHA512" => new System.Security.Cryptography.HMACSHA512(key),
                _ => new System.Security.Cryptography.HMACSHA1(key)
            };

            var hash = hmac.ComputeHash(counterBytes);
            // The low 4 bits of the last hash byte give an offset of 0 to 15. For SHA1's 20-byte
            // hash, offset+3 is at most 18, so the four-byte read stays in range.
            int offset = hash[hash.Length - 1] & 0x0f;
            // Masking the first byte with 0x7f clears the sign bit, so bin is a non-negative
            // 31-bit value.
            var bin = ((hash[offset] & 0x7f) << 24)
                    | ((hash[offset + 1] & 0xff) << 16)
                    | ((hash[offset + 2] & 0xff) << 8)
                    | (hash[offset + 3] & 0xff);

            // With 6 digits the modulus is 1,000,000, so bin 1234567890 yields 567890. PadLeft
            // restores leading zeros, so 4321 becomes "004321".
            var otp = bin % (int)Math.Pow(10, digits);
            return otp.ToString().PadLeft(digits, '0');
        }

        // ── Base32 Decode (RFC 4648) ──

        private static byte[] Base32Decode(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return Array.Empty<byte>();

            // Spaces, dashes and trailing '=' padding are removed, and the string is upper-cased,
            // so lowercase or grouped secrets decode the same way.
            input = input.Trim().ToUpperInvariant().Replace(" ", "").Replace("-", "").TrimEnd('=');

            string base32Chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
            int buffer = 0;
            int bitsLeft = 0;
            int count = 0;
            // Each character carries 5 bits, so 16 characters give at most 10 bytes.
            byte[] result = new byte[input.Length * 5 / 8];

            foreach (char c in input)
            {
                int val = base32Chars.IndexOf(c);
                // Characters outside the alphabet are skipped silently and add no bits.
                if (val < 0) continue;

                buffer = (buffer << 5) | val;
                bitsLeft += 5;

                // Each time 8 or more bits have collected, the top 8 unread bits are emitted and
                // leftover bits stay in the buffer for the next byte.
                if (bitsLeft >= 8)
                {
                    bitsLeft -= 8;
                    if (count < result.Length)
                        result[count++] = (byte)((buffer >> bitsLeft) & 0xFF);
                }
            }

            // Only the bytes actually written are returned, which is fewer than the array size
            // when characters were skipped.
            return result.Take(count).ToArray();
        }

        // Gradient colors for the initial circle
        private static readonly string[] _colors = new[]
        {
            "#667eea", "#764ba2", "#f093fb", "#4facfe",
            "#43e97b", "#fa709a", "#fee140", "#30cfd0", "#a18cd1",
        };

        // ── Commands ──

        [JsonIgnore]
        public ICommand CopyCommand { get; set; }
        [JsonIgnore]
        public ICommand EditCommand { get; set; }
        [JsonIgnore]
        public ICommand DeleteCommand { get; set; }

        [JsonIgnore]
        public Action<OTPAccountItem> OnCopyRequested { get; set; }
        [JsonIgnore]
        public Action<OTPAccountItem> OnEditRequested { get; set; }
        [JsonIgnore]
        public Action<OTPAccountItem> OnDeleteRequested { get; set; }

        public OTPAccountItem()
        {
            // Each command passes this item to its callback, so one handler can serve every
            // account in a list.
            CopyCommand = new SimpleCommand(_ => OnCopyRequested?.Invoke(this));
            EditCommand = new SimpleCommand(_ => OnEditRequested?.Invoke(this));
            DeleteCommand = new SimpleCommand(_ => OnDeleteRequested?.Invoke(this));
        }
    }
}
