/*
 * Describes one .bin entry listed in a manifest: its type, language, version, release state,
 * timestamp, hash and size. It supplies the order used when LoadManifest sorts entries, plus
 * display forms of the version and release.
 */
namespace MiscLib
{
    public struct ManifestHexFileInfo : System.IComparable<ManifestHexFileInfo>
    {
        public string InstType;
        public string Lang;
        public string Version;
        public string VersionDateTime;
        public string Release;
        public byte[] Hash;
        public long Filesize;


        /// <summary>
        /// Only three fields form the name. For example, InstType "3", Lang "en" and Version "101"
        /// give "3_en_101.bin".
        /// </summary>
        public string Filename()
        {
            return InstType + "_" + Lang + "_" + Version + ".bin";
        }

        public int CompareTo(ManifestHexFileInfo rhs)
        {
            int this_insttype = Misc.intVal(InstType);
            int rhs_insttype = Misc.intVal(rhs.InstType);
            int result;
            // Numeric order is used only when both intVal results are non-zero. Otherwise the raw
            // InstType strings are compared with culture-sensitive CompareTo.
            if ((this_insttype == 0) || (rhs_insttype == 0))
            {
                result = InstType.CompareTo(rhs.InstType);
            }
            else
            {
                result = this_insttype.CompareTo(rhs_insttype);
            }
            if (result != 0)
                return result;
            // Versions are compared as text after dotting. This puts "1.05" before "1.10", but
            // also puts "10.00" before "9.00".
            result = VersionWithDot().CompareTo(rhs.VersionWithDot());
            if (result != 0)
                return result;
            // The comparison uses display labels, so "Pre-released" sorts before "Released".
            result = ShowRelease(Release).CompareTo(ShowRelease(rhs.Release));
            if (result != 0)
                return result;
            result = Lang.CompareTo(rhs.Lang);
            if (result != 0)
                return result;
            return this.VersionDateTime.CompareTo(rhs.VersionDateTime);

        }
        public override string ToString()
        {
            return string.Format("{0} {1} ver {2} {3} {4}", InstType, Lang, this.VersionWithDot(), ShowRelease(Release), VersionDateTime);
        }

        /// <summary>
        /// Inserts a dot after the first character of a three-character version that has no dot:
        /// "105" becomes "1.05". "1050" and "1.05" stay unchanged, and null becomes "".
        /// </summary>
        public string VersionWithDot()
        {
            string tmp = Version == null ? "" : Version;

            if (tmp.Length == 3 && tmp.IndexOf(".") == -1)
                tmp = tmp.Substring(0, 1) + "." + tmp.Substring(1, 2);
            return tmp;
        }

        /// <summary>
        /// Maps only "rel" and "pre". Any other value, including null, is returned as it is.
        /// </summary>
        public static string ShowRelease(string release)
        {
            if (release == "rel")
                return "Released";
            if (release == "pre")
                return "Pre-released";
            return release;
        }
    }
}
