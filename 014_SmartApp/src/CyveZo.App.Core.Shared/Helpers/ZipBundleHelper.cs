/*
 * Reads a firmware bundle from a zip stream. It deserializes three JSON entries into the returned
 * BundleContent and checks a SHA-256 hash over their raw text against a base64 digest stored in
 * the bundle. GetBundleContentFromFileStream drives the flow, IsHashValid decodes and compares the
 * digests, and CreateSh256Hash produces the lowercase hex SHA-256 of a UTF-8 string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using SmartApp.Core.Exceptions;
using SmartApp.Core.Rfu;

namespace SmartApp.Core.Helpers
{
    internal static class ZipBundleHelper
    {
        public static BundleContent GetBundleContentFromFileStream(Stream fileStream)
        {
            using var bundle = new ZipArchive(fileStream ?? throw new ArgumentNullException("Specified file stream can not be null."), ZipArchiveMode.Read);
            List<string> hashFiles = new List<string>();
            // Entries are matched by file name alone, so folder paths inside the archive are
            // ignored and the first match wins. All four entries must exist, because a missing one
            // is null and its Open call below then throws.
            var distributionData = bundle.Entries.FirstOrDefault(e => e.Name == "distribution.json");
            var manifestData = bundle.Entries.FirstOrDefault(e => e.Name == "manifest.json");
            var firmwareUpdateData = bundle.Entries.FirstOrDefault(e => e.Name.StartsWith("Baha"));
            var verificationSignatureData = bundle.Entries.FirstOrDefault(e => e.Name == "verificationSignature.sha2");

            FirmwareUpdatePackageData firmwareUpdate;
            using (var reader = new StreamReader(firmwareUpdateData.Open()))
            {
                var fw = reader.ReadToEnd();
                // The raw texts are collected in this order: firmware, distribution, manifest.
                // They are then joined with "-" for hashing, so reordering these blocks changes
                // the hash and makes verification fail.
                hashFiles.Add(fw);
                firmwareUpdate = JsonConvert.DeserializeObject<FirmwareUpdatePackageData>(fw);
            }

            DistributionInformation distributionInformation;
            using (var reader = new StreamReader(distributionData.Open()))
            {
                var dist = reader.ReadToEnd();
                hashFiles.Add(dist);
                distributionInformation = JsonConvert.DeserializeObject<DistributionInformation>(dist);
            }

            ManifestInformation manifestInformation;
            using (var reader = new StreamReader(manifestData.Open()))
            {
                var manifest = reader.ReadToEnd();
                hashFiles.Add(manifest);
                manifestInformation = JsonConvert.DeserializeObject<ManifestInformation>(manifest);
            }
            using (var reader = new StreamReader(verificationSignatureData.Open()))
            {
                try
                {
                    var verificationSha2Hash = reader.ReadToEnd();
                    var formatedStringToTest = string.Join("-", hashFiles);
                    if (!IsHashValid(formatedStringToTest, verificationSha2Hash))
                    {
                        throw new ZipBundleHashNotValidException("The hash of the files content doesn't match the hash in provided sha2 file.");
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in this block, including a digest that is not valid base64, is
                    // rethrown as ZipBundleHashNotValidException. JSON errors from the blocks
                    // above happen earlier and are not wrapped.
                    throw new ZipBundleHashNotValidException(ex.Message);
                }
            }

            return new BundleContent(distributionInformation, manifestInformation, firmwareUpdate);
        }
        private static bool IsHashValid(string input, string hash)
        {
            string inputHash = CreateSh256Hash(input);
            // The stored value is base64 of the raw digest. A 32-byte SHA-256 digest is 44 base64
            // characters, which are decoded here and re-encoded as 64 hex characters to match
            // CreateSh256Hash's output.
            byte[] data = Convert.FromBase64String(hash);
            string providedHashHex = string.Join("", data.Select(b => b.ToString("x2")).ToArray());
            return StringComparer.OrdinalIgnoreCase.Compare(inputHash, providedHashHex) == 0;
        }
        private static string CreateSh256Hash(string input)
        {
            using SHA256 sha256 = SHA256.Create();
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            byte[] hashBytes = sha256.ComputeHash(inputBytes);
            return string.Join("", hashBytes.Select(b => b.ToString("x2")).ToArray());
        }
    }
}
