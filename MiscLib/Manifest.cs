/*
 * Holds the manifest's file entries, which XML deserialization fills in.
 */
namespace MiscLib
{
    public struct Manifest
    {
        public ManifestHexFileInfo[] files;
    }
}
