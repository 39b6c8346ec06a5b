using System;
using System.IO;
using MiscLib;

/// <summary>
/// Usage: MiscLibExample MANIFEST HEXKEY TEXT. Loads the signed manifest, checks each file it
/// lists beside it, and encrypts and decrypts TEXT with the same 8-byte key.
/// </summary>
static class Program
{
    static int Main(string[] args)
    {
        byte[] key = EncryptString.HexToByteArray(args[1]);
        HexManifest.ManifestPath = args[0];
        Manifest manifest;
        int result = HexManifest.LoadManifest(key, out manifest);
        Console.WriteLine("LoadManifest: " + result);
        if (result == 0)
        {
            foreach (ManifestHexFileInfo info in manifest.files)
            {
                string file = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[0])), info.Filename());
                bool same = info.Hash != null && File.Exists(file) && HexManifest.HashsMatch(info.Hash, HexManifest.GetFileHash(key, file));
                Console.WriteLine("{0} | {1} | {2}", info, info.Filename(), same ? "hash matches" : "missing or changed");
            }
        }

        byte[] cipher = EncryptString.EncryptStringToBytes(args[2], key, key);
        Console.WriteLine("Encrypted: " + EncryptString.ByteArrayToHex(cipher));
        Console.WriteLine("Decrypted: " + EncryptString.DecryptStringFromBytes(cipher, key, key));
        Console.WriteLine("Manifest: " + Path.GetFullPath(args[0]).SmartPathName());
        return result;
    }
}
