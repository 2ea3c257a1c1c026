using System;
using System.Collections.Generic;
using System.Linq;

namespace com.galnoria.jaltelix.DataTypes
{
    /// <summary>
    /// Class IQVersion provides versioning feature in following format: Major.Minor.Revision.Build.
    /// </summary>
    public class IQVersion
    {
        /// <summary>
        /// Upper limit for the element count, and the size used when none is given.
        /// </summary>
        private const uint DefaultVersionDataSize = 4;

        /// <summary>
        /// Gets or sets the major.
        /// </summary>
        /// <value>The major.</value>
        public uint Major { get; set; }

        /// <summary>
        /// Gets or sets the minor.
        /// </summary>
        /// <value>The minor.</value>
        public uint Minor { get; set; }

        /// <summary>
        /// Gets or sets the revision.
        /// </summary>
        /// <value>The revision.</value>
        public uint Revision { get; set; }

        /// <summary>
        /// Gets or sets the build.
        /// </summary>
        /// <value>The build.</value>
        public uint Build { get; set; }

        /// <summary>
        /// Gets the version data size.
        /// </summary>
        /// <value>The size of the version data.</value>
        public uint VersionDataSize
        {
            get { return _versionDataSize; }
        }

        /// <summary>
        /// How many of Major, Minor, Revision and Build count. ToString, the comparisons and the
        /// equality checks ignore the rest.
        /// </summary>
        private uint _versionDataSize = DefaultVersionDataSize;
        /// <summary>
        /// Shown by ToString instead of "NA" while every significant element is zero.
        /// </summary>
        private string _warningMessage = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="IQVersion"/> class.
        /// </summary>
        public IQVersion()
        {
            Major = 0;
            Minor = 0;
            Revision = 0;
            Build = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IQVersion"/> class with version data composed of 2 numbers.
        /// </summary>
        /// <param name="major">The major.</param>
        /// <param name="minor">The minor.</param>
        public IQVersion(uint major, uint minor)
        {
            Major = major;
            Minor = minor;
            // Revision and Build stay 0 and are ignored. Comparing this version with a
            // four-element one throws.
            _versionDataSize = 2;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IQVersion"/> class with version data composed of 4 numbers.
        /// </summary>
        /// <param name="major">The major.</param>
        /// <param name="minor">The minor.</param>
        /// <param name="revision">The revision.</param>
        /// <param name="build">The build.</param>
        public IQVersion(uint major, uint minor, uint revision, uint build)
        {
            Major = major;
            Minor = minor;
            Revision = revision;
            Build = build;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IQVersion"/> class with version data from byte list.
        /// </summary>
        /// <param name="list">List with byte values.</param>
        /// <param name="versionDataSize">Expected number of version elements.</param>
        public IQVersion(IList<byte> list, uint versionDataSize = DefaultVersionDataSize)
        {
            // Reads only the first versionDataSize entries; extra entries are ignored.
            Parse(list, versionDataSize);
        }

        /// <summary>
        /// Parses version with expected version data size. Following formats of versioning data are possible: only Major, Major.Minor, Major.Minor.Revision, Major.Minor.Revision.Build.
        /// </summary>
        /// <typeparam name="T">Byte equivalent type, like byte, char, etc.</typeparam>
        /// <param name="versionBytesList">Version data list.</param>
        /// <param name="versionDataSize">Expected number of version elements. Default value is 4 and valid range is 1..4</param>
        /// <exception cref="System.ArgumentException"></exception>
        public void Parse<T>(IList<T> versionBytesList, uint versionDataSize = DefaultVersionDataSize)
        {
            // Only an empty list is rejected up front. A list shorter than versionDataSize fails
            // later at the missing index, after the earlier elements are already overwritten.
            if (versionBytesList.Count == 0 || versionDataSize == 0)
                throw new ArgumentException(string.Format("Number of digits cannot be ZERO"));
            if (versionDataSize > DefaultVersionDataSize)
                throw new ArgumentException(string.Format(
                    "Number of digits cannot be greater as {0}, but {1}", DefaultVersionDataSize,
                    versionDataSize));

            // Convert.ToUInt32 takes the code point of a char, so '1' gives 49, not 1. A negative
            // or non-convertible element throws.
            Major = Convert.ToUInt32(versionBytesList[0]);
            if (versionDataSize > 1)
                Minor = Convert.ToUInt32(versionBytesList[1]);
            // Elements beyond versionDataSize keep their earlier values; they are not reset to 0.
            if (versionDataSize > 2)
                Revision = Convert.ToUInt32(versionBytesList[2]);
            if (versionDataSize > 3)
                Build = Convert.ToUInt32(versionBytesList[3]);

            // Set last, so a throw above leaves the previous size in place.
            _versionDataSize = versionDataSize;
        }

        /// <summary>
        /// Parses version with expected version data size. Following formats of versioning data are possible: only Major, Major.Minor, Major.Minor.Revision, Major.Minor.Revision.Build.
        /// </summary>
        /// <typeparam name="T">Byte equivalent type, like byte, char etc.</typeparam>
        /// <param name="versionBytesArray">Version data array.</param>
        /// <param name="versionDataSize">Expected number of version elements. Default value is 4 and valid range is 1..4</param>
        public void Parse<T>(T[] versionBytesArray, uint versionDataSize = DefaultVersionDataSize)
        {
            // The array is copied to a list, and the list overload does all the checks.
            Parse(versionBytesArray.ToList(), versionDataSize);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            string sVer;
            // The all-zero test honours the size, so a size-2 version 0.0 also prints "NA" or the
            // warning text.
            if (IsEqual(0, 0, 0, 0))
                sVer = string.IsNullOrEmpty(_warningMessage) ? "NA" : _warningMessage;
            else
            {
                sVer = Major.ToString();
                if (_versionDataSize > 1)
                    sVer += string.Format(".{0}", Minor.ToString());
                if (_versionDataSize > 2)
                    sVer += string.Format(".{0}", Revision.ToString());
                if (_versionDataSize > 3)
                    sVer += string.Format(".{0}", Build.ToString());
            }
            return sVer;
        }

        /// <summary>
        /// Write byte values of the <see cref="IQVersion"/> in the list.
        /// For example: Version 1.2.3.4 will cause to write the following byte list: 01 02 03 04.
        /// </summary>
        /// <returns>List with byte values.</returns>
        public List<byte> ToList()
        {
            // Casting to byte keeps the low 8 bits, so an element of 300 is written as 44.
            var ret = new List<byte> { (byte)Major };
            if (_versionDataSize > 1)
                ret.Add((byte)Minor);
            if (_versionDataSize > 2)
                ret.Add((byte)Revision);
            if (_versionDataSize > 3)
                ret.Add((byte)Build);

            return ret;
        }

        /// <summary>
        /// Determines whether the version is equal or greater than given one. Valid number of arguments depends on <see cref="IQVersion.VersionDataSize">version data size</see>. First argument is major version element and others are from major to minor one.
        /// </summary>
        /// <param name="major">Pattern major.</param>
        /// <param name="minor">Pattern minor.</param>
        /// <param name="revision">Pattern revision.</param>
        /// <param name="build">Pattern build.</param>
        /// <returns><c>true</c> if this instance is equal or greater than given one; otherwise, <c>false</c>.</returns>
        public bool IsEqualOrGreater(uint major, uint minor = 0, uint revision = 0, uint build = 0)
        {
            // Pattern arguments beyond VersionDataSize are ignored, e.g. a size-2 version 1.2 is
            // equal or greater than (1, 2, 99).
            if (IsEqual(major, minor, revision, build))
                return true;
            if (isGreater(major, minor, revision, build))
                return true;

            return false;
        }

        /// <summary>
        /// Determines whether the version is equal or greater than given one. Number of version elements need to be the same.
        /// </summary>
        /// <param name="version2Compare">Pattern version.</param>
        /// <returns><c>true</c> if this instance is equal or greater than given one; otherwise, <c>false</c>.</returns>
        /// <exception cref="System.ArgumentException">Version data size should be the same for comparation</exception>
        public bool IsEqualOrGreater(IQVersion version2Compare)
        {
            if (_versionDataSize != version2Compare.VersionDataSize)
                throw new ArgumentException(string.Format(
                    "Version data size should be the same for comparation, but {0} != {1}", _versionDataSize,
                    version2Compare.VersionDataSize));

            return IsEqualOrGreater(version2Compare.Major, version2Compare.Minor, version2Compare.Revision,
                                    version2Compare.Build);
        }

        /// <summary>
        /// Determines whether the version is less than or equal to given one. Valid number of arguments depends on <see cref="IQVersion.VersionDataSize"/>.
        /// First argument is major version element and others are from major to minor one.
        /// </summary>
        /// <param name="major">Pattern major.</param>
        /// <param name="minor">Pattern minor.</param>
        /// <param name="revision">Pattern revision.</param>
        /// <param name="build">Pattern build.</param>
        /// <returns><c>true</c> if this instance is less or equal than given one; otherwise, <c>false</c>.</returns>
        public bool IsLessOrEqual(uint major, uint minor = 0, uint revision = 0, uint build = 0)
        {
            // Must come before the isGreater test. For sizes below 4, isGreater also returns true
            // when the significant elements are equal, and without this check equal versions would
            // not count as less or equal.
            if (IsEqual(major, minor, revision, build))
                return true;
            if (!isGreater(major, minor, revision, build))
                return true;

            return false;
        }

        /// <summary>
        /// Determines whether the version is less than or equal to given one. Number of version elements need to be the same.
        /// </summary>
        /// <param name="version2Compare">The version2 compare.</param>
        /// <returns><c>true</c> if current version is less than or equal to given one; otherwise, <c>false</c>.</returns>
        /// <exception cref="System.ArgumentException">Version data size should be the same for comparation</exception>
        public bool IsLessOrEqual(IQVersion version2Compare)
        {
            if (_versionDataSize != version2Compare.VersionDataSize)
                throw new ArgumentException(string.Format(
                    "Version data size should be the same for comparation, but {0} != {1}", _versionDataSize,
                    version2Compare.VersionDataSize));

            return IsLessOrEqual(version2Compare.Major, version2Compare.Minor, version2Compare.Revision,
                                 version2Compare.Build);
        }

        /// <summary>
        /// Determines whether the version is equal to given one. Number of version elements need to be the same.
        /// </summary>
        /// <param name="version2Compare">Pattern version.</param>
        /// <returns><c>true</c> if the version is equal to given; otherwise, <c>false</c>.</returns>
        /// <exception cref="System.ArgumentException">Version data size should be the same for comparation</exception>
        public bool IsEqual(IQVersion version2Compare)
        {
            if (_versionDataSize != version2Compare.VersionDataSize)
                throw new ArgumentException(string.Format(
                    "Version data size should be the same for comparation, but {0} != {1}", _versionDataSize,
                    version2Compare.VersionDataSize));

            return IsEqual(version2Compare.Major, version2Compare.Minor, version2Compare.Revision,
                           version2Compare.Build);
        }

        /// <summary>
        /// Determines whether the version is equal to given one. Valid number of arguments depends on <see cref="IQVersion.VersionDataSize"/>.
        /// First argument is major version element and others are from major to minor one.
        /// </summary>
        /// <param name="major">Pattern major.</param>
        /// <param name="minor">Pattern minor.</param>
        /// <param name="revision">Pattern revision.</param>
        /// <param name="build">Pattern build.</param>
        /// <returns><c>true</c> if the version is equal to given; otherwise, <c>false</c>.</returns>
        public bool IsEqual(uint major, uint minor = 0, uint revision = 0, uint build = 0)
        {
            // Only the first VersionDataSize elements are compared; pattern values past them never
            // matter.
            if (Major != major)
                return false;
            if (_versionDataSize > 1 &&
                Minor != minor)
                return false;
            if (_versionDataSize > 2 &&
                Revision != revision)
                return false;
            // Build is compared only at size 4.
            return (_versionDataSize <= 3 || Build == build);
        }

        /// <summary>
        /// Determines whether the version is greater than given one. Valid number o arguments depends on <see cref="IQVersion.VersionDataSize"/>.
        /// First argument is major version element and others are from major to minor one.
        /// </summary>
        /// <param name="major">Pattern major.</param>
        /// <param name="minor">Pattern minor.</param>
        /// <param name="revision">Pattern revision.</param>
        /// <param name="build">Pattern build.</param>
        /// <returns><c>true</c> if this instance is grater than given; otherwise, <c>false</c>.</returns>
        private bool isGreater(uint major, uint minor = 0, uint revision = 0, uint build = 0)
        {
            // Elements are compared from most to least significant, and the first difference
            // decides, e.g. 2.0 beats 1.9.
            if (Major > major)
                return true;
            if (Major < major)
                return false;

            // When the significant elements run out and all are equal, the result is true. Both
            // public callers test IsEqual first, so that case never decides their answer.
            if (_versionDataSize > 1)
            {
                if (Minor > minor)
                    return true;
                if (Minor < minor)
                    return false;
            }
            else
                return true;

            if (_versionDataSize > 2)
            {
                if (Revision > revision)
                    return true;
                if (Revision < revision)
                    return false;
            }
            else
                return true;

            // At full size, equal builds give false here, unlike the shorter sizes above.
            if (_versionDataSize > 3)
                return Build > build;

            return true;
        }

        /// <summary>
        /// Set warning message, which is displayed instead of NA.
        /// </summary>
        /// <param name="warningMessage">Text of the warning message.</param>
        public void SetWarningString(string warningMessage)
        {
            // Null or empty text brings back "NA". The text shows only while the version is all
            // zero.
            _warningMessage = warningMessage;
        }
    }
}
