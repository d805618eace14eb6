/*
 * Describes one installed app on one device: app and OS version codes with their decoded strings,
 * device type, and screen and device sizes. It also carries a server-assigned ID guarded by a
 * lock. Equality comes in two strengths, with and without the ID, and Matches accepts either a
 * shared nonzero ID or equal fields. Read and Write serialize the same fields in the same order
 * for the saved file, and Check yields the checksum stored beside them. EncodeVersion and
 * DecodeVersion convert between dotted version strings and a packed four-byte code.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Rebar.Util;

namespace Rebar.Sauron {
public class AppInstance {
    /// <summary>
    /// 0 means no ID has been assigned yet.
    /// </summary>
    private ulong appInstanceID;
    /**
     * This MUST be held when accessing/changing appInstanceId
     */
    private readonly object appInstanceIDLock = new object();

    public AppInstance() {}

    public AppInstance(long version, string versionName, string deviceType, long osVersion, string osVersionName, int screenWidth, int screenHeight, int deviceWidth, int deviceHeight) {
        Version = version;
        VersionName = versionName;
        DeviceType = deviceType;
        OsVersion = osVersion;
        OsVersionName = osVersionName;
        ScreenWidth = screenWidth;
        ScreenHeight = screenHeight;
        DeviceWidth = deviceWidth;
        DeviceHeight = deviceHeight;
    }

    public long Version {
        get; private set;
    }

    public string VersionName {
        get; private set;
    }

    public string DeviceType {
        get; private set;
    }

    public long OsVersion {
        get; private set;
    }

    public string OsVersionName {
        get; private set;
    }

    public int ScreenWidth {
        get; private set;
    }

    public int ScreenHeight {
        get; private set;
    }

    public int DeviceWidth {
        get; private set;
    }

    public int DeviceHeight {
        get; private set;
    }

    public ulong GetAppInstanceID() {
        lock(appInstanceIDLock) {
            return appInstanceID;
        }
    }

    public void SetAppInstanceID(ulong newID) {
        lock(appInstanceIDLock) {
            appInstanceID = newID;
        }
    }

    /// <summary>
    /// Compares the numeric fields, DeviceType and the ID; VersionName and OsVersionName are not
    /// compared.
    /// </summary>
    public override bool Equals(System.Object o) {
        if(!(o is AppInstance)) {
            return false;
        }

        if(ReferenceEquals(this, o)) {
            return true;
        }

        AppInstance other = (AppInstance)o;

        return ObjectUtil.IsEqual(Version, other.Version) 
            && ObjectUtil.IsEqual(DeviceType, other.DeviceType)
            && ObjectUtil.IsEqual(OsVersion, other.OsVersion)
            && ObjectUtil.IsEqual(ScreenWidth, other.ScreenWidth)
            && ObjectUtil.IsEqual(ScreenHeight, other.ScreenHeight)
            && ObjectUtil.IsEqual(DeviceWidth, other.DeviceWidth)
            && ObjectUtil.IsEqual(DeviceHeight, other.DeviceHeight)
            && this.appInstanceID == other.appInstanceID;
    }

    public bool EqualsExceptForAppInstanceID(AppInstance other) {
        return ObjectUtil.IsEqual(Version, other.Version) 
            && ObjectUtil.IsEqual(DeviceType, other.DeviceType)
            && ObjectUtil.IsEqual(OsVersion, other.OsVersion)
            && ObjectUtil.IsEqual(ScreenWidth, other.ScreenWidth)
            && ObjectUtil.IsEqual(ScreenHeight, other.ScreenHeight)
            && ObjectUtil.IsEqual(DeviceWidth, other.DeviceWidth)
            && ObjectUtil.IsEqual(DeviceHeight, other.DeviceHeight);
    }

    /// <summary>
    /// Two records with the same nonzero ID match whatever their fields; when the IDs differ or are
    /// both 0, the fields decide.
    /// </summary>
    public bool Matches(AppInstance other) {
        lock(appInstanceIDLock){
            if(appInstanceID == other.appInstanceID && appInstanceID != 0) {
                return true;
            }
        }
        return EqualsExceptForAppInstanceID(other);
    }

    /// <summary>
    /// Sums per-field hashes plus the ID modulo 97, covering the same fields Equals compares.
    /// </summary>
    public override int GetHashCode() {
        return (Version == 0 ? 0 : Version.GetHashCode()) 
            + (DeviceType == null ? 0 : DeviceType.GetHashCode())
            + (OsVersion == 0 ? 0 : OsVersion.GetHashCode())
            + (ScreenWidth == 0 ? 0 : ScreenWidth.GetHashCode())
            + (ScreenHeight == 0 ? 0 : ScreenHeight.GetHashCode())
            + (DeviceWidth == 0 ? 0 : DeviceWidth.GetHashCode())
            + (DeviceHeight == 0 ? 0 : DeviceHeight.GetHashCode())
            + (int)(GetAppInstanceID() % 97);
    }

    /// <summary>
    /// Must read in the exact order Write uses, and always reads the trailing ID, so it only fits
    /// output written with includeAppInstanceID true. The version names are rebuilt from the codes
    /// rather than stored.
    /// </summary>
    public object Read(ExtendedDataInputStream input) {
        Version = input.ReadUnsignedInt();
        VersionName = DecodeVersion(Version);
        DeviceType = input.ReadUTF();
        OsVersion = input.ReadUnsignedInt();
        OsVersionName = DecodeVersion(OsVersion);
        ScreenWidth = input.ReadUnsignedShort();
        ScreenHeight = input.ReadUnsignedShort();
        DeviceWidth = input.ReadUnsignedShort();
        DeviceHeight = input.ReadUnsignedShort();
        SetAppInstanceID(input.ReadUnsignedLong());
        return null;
    }

    /// <summary>
    /// Field order here defines the layout Read expects, so the two must change together.
    /// </summary>
    public object Write(ExtendedDataOutputStream output, bool includeAppInstanceID) {
        output.WriteUnsignedInt(Version);
        output.WriteUTF(DeviceType);
        output.WriteUnsignedInt(OsVersion);
        output.WriteShort(ScreenWidth);
        output.WriteShort(ScreenHeight);
        output.WriteShort(DeviceWidth);
        output.WriteShort(DeviceHeight);

        if(includeAppInstanceID) {
            output.WriteUnsignedLong(GetAppInstanceID());
        }
        return null;
    }

    /// <summary>
    /// Adds a cheap fold of each field: Version halved, the first four bytes of the MD5 of
    /// DeviceType's UTF-8 bytes as an int, OsVersion modulo 17, the sizes divided or reduced by
    /// small numbers, and the ID modulo 97. Because it includes the ID, it must be computed after
    /// the ID is set and before it changes.
    /// </summary>
    public long Check(object checkInfo) {
        return (Version == 0 ? 0 : Version/2) 
            + (DeviceType == null ? 0 : BitConverter.ToInt32(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(DeviceType)), 0))
            + (OsVersion == 0 ? 0 : OsVersion % 17)
            + (ScreenWidth == 0 ? 0 : ScreenWidth/7)
            + (ScreenHeight == 0 ? 0 : ScreenHeight/5)
            + (DeviceWidth == 0 ? 0 : DeviceWidth/3)
            + (DeviceHeight == 0 ? 0 : DeviceHeight % 11)
            + (long)(GetAppInstanceID() % 97);
    }

    /// <summary>
    /// Takes the first run of up to four dot-separated digit groups, so "v2.10 beta" yields "2.10",
    /// and ORs part i in shifted left by (3 - i) * 8. Example: "1.2.3" gives 1&lt;&lt;24 |
    /// 2&lt;&lt;16 | 3&lt;&lt;8 = 16909056. Null input, no digits, or any exception gives 0, the
    /// last with a warning.
    /// </summary>
    public static long EncodeVersion(string fullVersionString) {
        try {
            if(fullVersionString == null) {
                return 0;
            }

            Match m = Regex.Match(fullVersionString, "(([0-9])+\\.){0,3}([0-9])+");
            string version = null;
            if(m.Success) {
                int index = m.Index;
                int length = m.Length;
                version = fullVersionString.Substring(index, length);
            }

            if(version == null) {
                return 0;
            }
            
            long versionCode = 0;
            int versionStart = 0;
            int versionEnd = 0;

            int i = 0;
            char[] buf = version.ToCharArray();
            for(; i < 4; i++) {
                while(versionEnd < buf.Length) {
                    if(Char.IsDigit(buf[versionEnd])) {
                        versionEnd++;
                    }
                    else if(buf[versionEnd] == '.') {
                        break;
                    }
                    else {
                        throw new Exception("Invalid character");
                    }
                }

                if(versionStart == versionEnd) {
                    throw new Exception("Bad dot formatting");
                }

                long versionPart = int.Parse(version.Substring(versionStart, versionEnd-versionStart));
                versionCode |= versionPart << ((3 - i)*8 & 63);
                versionStart = versionEnd + 1;;
                versionEnd = versionStart;
                // Stops once the string is used up, so shorter versions leave the low bytes zero.
                if(versionStart >= version.Length) {
                    break;
                }
            }

            if(versionStart < version.Length) {
                throw new Exception("Version too long");
            }
            
            return versionCode;
        }catch(Exception e) {
            Sauron.Instance.LogWarning("Invalid version number " + fullVersionString + e);
            return 0;
        }
    }

    /// <summary>
    /// Reads the four bytes from low to high, prepending each one, and skips zero bytes until the
    /// first nonzero one or the top byte. So 16909056 decodes to "1.2.3", and "1.0" encoded as
    /// 16777216 decodes to "1".
    /// </summary>
    public static string DecodeVersion (long codedVersion) {
        // no check for negative version...that should never happen
        StringBuilder versionBuilder = new StringBuilder();
        bool forceAdd = false;
        const int numParts = 4;
        for(int i = 0; i < numParts; i++) {
            // get the part we're concerned with
            long smallerVersion = ((uint)codedVersion >> (i*8)) & 0xFF;
            // build the string if the data is non-zero or we're on the last part, or if we're forcing the issue
            if(smallerVersion != 0 || i == numParts - 1 || forceAdd) {
                if(forceAdd) {
                    versionBuilder.Insert(0, '.');
                }
                versionBuilder.Insert(0, smallerVersion.ToString());
                forceAdd = true;
            }
        }
        return versionBuilder.ToString();
    }
}
}
