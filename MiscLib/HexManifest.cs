/*
 * Loads a manifest file whose first bytes are an HMAC-SHA1 tag over the rest of the file. It
 * checks that tag with the caller's key, then deserializes the remainder as XML into a Manifest
 * and sorts its file entries. ManifestPath is static state shared by all callers and must be set
 * before LoadManifest is called. GetHash and GetFileHash compute the same kind of HMAC over a
 * whole stream or file, and HashsMatch compares two byte arrays.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace MiscLib
{
    public class HexManifest
    {
        /// <summary>
        /// Empty until assigned. While it is empty, File.Exists is false and LoadManifest returns
        /// 1.
        /// </summary>
        static string manifestPath = "";
        public static string ManifestPath
        {
            get
            {
                return manifestPath;
            }
            set
            {
                manifestPath = value;
            }
        }

        /// <summary>
        /// Reads the stored tag from the current position. The tag is HashSize/8 = 160/8 = 20 bytes
        /// long. The method then HMACs everything after the tag up to the end of the stream and
        /// returns 0 on a match or 1 on a mismatch.
        /// </summary>
        public static int VerifySecuredfile(byte[] key, System.IO.FileStream inStream)
        {
            System.Security.Cryptography.HMACSHA1 hm = new System.Security.Cryptography.HMACSHA1(key);
            byte[] storedHash = new byte[hm.HashSize / 8];

            inStream.Read(storedHash, 0, storedHash.Length);
            // This is where the payload starts. ComputeHash reads to the end of the stream, so the
            // position is restored from here only on success. A mismatch leaves the stream at its
            // end.
            long pos = inStream.Position;
            byte[] computedHash = hm.ComputeHash(inStream);
            hm.Dispose();

            for (int i = 0; i < storedHash.Length; i++)
                if (computedHash[i] != storedHash[i])
                    return 1;

            inStream.Position = pos;
            return 0;
        }
        /// <summary>
        /// Returns 0 on success, 1 if the file is missing, and 2 if the tag check fails. On either
        /// failure, manifest stays a default Manifest whose files is null.
        /// </summary>
        public static int LoadManifest(byte[] key, out Manifest manifest)
        {
            manifest = new Manifest();

            if (!System.IO.File.Exists(manifestPath))
            {
                System.Console.WriteLine("Can't find Manifest file at:" + manifestPath);
                return 1;
            }
            System.IO.FileStream fs = new System.IO.FileStream(manifestPath, System.IO.FileMode.Open);
            // Verification must run before deserializing. Because it leaves fs just past the
            // 20-byte tag, the XML reader starts at the payload.
            int iResult = VerifySecuredfile(key, fs);
            if (iResult != 0)
            {
                fs.Close();
                System.Console.WriteLine("Manifest corrupt.");
                return 2;
            }

            XmlSerializer xs = new XmlSerializer(typeof(Manifest));
            XmlReaderSettings settings = new XmlReaderSettings();
            // Rejects DTDs and turns off external resolution, so the XML cannot pull in outside
            // content.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            // The reader closes the file when it is disposed, also when the XML does not deserialize.
            settings.CloseInput = true;
            using (XmlReader reader = XmlReader.Create(fs, settings))
            {
                manifest = (Manifest)xs.Deserialize(reader);
            }

            // The reader has already closed fs through CloseInput, so calling Close again has no
            // further effect.
            fs.Close();
            /* sort */
            Array.Sort(manifest.files);
            // The entries are sorted with ManifestHexFileInfo.CompareTo: by type, version, release
            // label, language, then timestamp.
            return 0;
        }

        /// <summary>
        /// Hashes the whole stream from position 0, wherever it currently is, then rewinds to 0 so
        /// the caller can read it again. The stream must therefore be seekable.
        /// </summary>
        public static byte[] GetHash(byte[] key, System.IO.Stream inStream)
        {
            using (System.Security.Cryptography.HMACSHA1 hm = new System.Security.Cryptography.HMACSHA1(key))
            {
                inStream.Position = 0;
                byte[] hash = hm.ComputeHash(inStream);
                inStream.Position = 0;
                return hash;
            }

        }

        public static byte[] GetFileHash(byte[] key, string fn)
        {
            using (System.IO.FileStream fs = new System.IO.FileStream(fn, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            {
                return GetHash(key, fs);
            }
        }
        /// <summary>
        /// Returns true only when the lengths are equal and every byte matches, so two empty arrays
        /// match. A null argument throws.
        /// </summary>
        public static bool HashsMatch(byte[] hash1, byte[] hash2)
        {
            if (hash1.Length != hash2.Length)
                return false;
            for (int i = 0; i < hash1.Length; i++)
                if (hash1[i] != hash2[i])
                    return false;
            return true;
        }

    }
}
