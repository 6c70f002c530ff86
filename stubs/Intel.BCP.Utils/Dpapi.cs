// Replacement for an outside library that can't be had: DPAPI entropy kept in the registry, and
// string encryption with it. Written from what MySettings calls.
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Intel.BCP.Utils
{
    public class EntropyNotAvailableException : Exception
    {
        public EntropyNotAvailableException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Random entropy bytes kept in a value under HKEY_LOCAL_MACHINE, created when missing.
    /// </summary>
    public class DpapiSalt
    {
        private readonly byte[] _entropy;

        public DpapiSalt(string registryKeyPath, string valueName)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(registryKeyPath))
                {
                    _entropy = key.GetValue(valueName) as byte[];
                    if (_entropy == null)
                    {
                        _entropy = new byte[32];
                        using (var random = RandomNumberGenerator.Create())
                            random.GetBytes(_entropy);
                        key.SetValue(valueName, _entropy, RegistryValueKind.Binary);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new EntropyNotAvailableException("Unable to read or create the entropy in " + registryKeyPath, ex);
            }
        }

        public byte[] GetEntropy()
        {
            return _entropy;
        }
    }

    /// <summary>
    /// DPAPI encryption with the given entropy; cipher text is Base64.
    /// </summary>
    public class EncryptionHelper
    {
        private readonly byte[] _entropy;

        public EncryptionHelper(byte[] entropy)
        {
            _entropy = entropy;
        }

        public string EncryptString(string text)
        {
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(text), _entropy, DataProtectionScope.CurrentUser));
        }

        public string DecryptString(string cipher)
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(cipher), _entropy, DataProtectionScope.CurrentUser));
        }
    }
}
