using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace LocalPDFKit.Ai
{
    /// <summary>
    /// Desktop settings store: persists <see cref="AiChatSettings"/> (including the API key)
    /// in the per-user profile. The file is protected with the Windows Data Protection API
    /// (DPAPI), so the stored key is encrypted at rest and bound to the current Windows user account.
    /// </summary>
    public sealed class AiSettingsStore : IAiSettingsStore
    {
        // %LOCALAPPDATA%\LocalPDFKit\.ai_config
        private static readonly string FilePath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "LocalPDFKit", ".ai_config");

        // Fixed optional entropy for DPAPI.
        private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("LocalPDFKit.AiChat.v1");

        /// <summary>
        /// Returns null both when the file is absent and when decryption or parsing fails, so the
        /// caller cannot tell the two apart.
        /// </summary>
        public AiChatSettings? Load()
        {
            try
            {
                if (!File.Exists(FilePath)) return null;
                byte[] encrypted = File.ReadAllBytes(FilePath);
                // Decrypting needs the same entropy bytes and the same Windows user that saved the
                // file. Another account, or a changed Entropy value, lands in the catch and gives
                // null.
                byte[] json = ProtectedData.Unprotect(encrypted, Entropy, DataProtectionScope.CurrentUser);
                return JsonSerializer.Deserialize<AiChatSettings>(json);
            }
            catch
            {
                // JSON that parses to null also yields null.
                return null; // corrupt/unreadable file → treat as "no saved settings"
            }
        }

        public void Save(AiChatSettings settings)
        {
            try
            {
                // The LocalPDFKit folder may not exist on first save.
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
                byte[] json = JsonSerializer.SerializeToUtf8Bytes(settings);
                byte[] encrypted = ProtectedData.Protect(json, Entropy, DataProtectionScope.CurrentUser);
                // Replaces the whole file. Any exception in these steps is swallowed, so the
                // caller gets no signal that the settings were not saved.
                File.WriteAllBytes(FilePath, encrypted);
            }
            catch
            {
                // Best-effort persistence: a failed write is ignored rather than crashing.
            }
        }
    }
}
