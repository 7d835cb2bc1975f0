/*
 * Maps a database version string to a Version value: 5.8 or above gives _10_6, text starting "5.7"
 * gives _8_1E, and anything else gives _4_20.
 */
using System;

namespace GalraNo.Engine.Erx.SureScripts
{
    public static class VersionHelper
    {
        const string EhrVersion57 = "5.7";
        public static Version ConvertToVersion(string dbVersion)
        {
            var now = new System.Version(dbVersion);
            // Checked first, so "5.70" yields _10_6.
            if (now.CompareTo(new System.Version("5.8")) >= 0)
                return Version._10_6;
            if (!dbVersion.StartsWith(EhrVersion57))
                return Version._4_20;
            return Version._8_1E;

        }
    }
    public enum Version
    {
        _4_20,
        _8_1E,
        _10_6
    }
}
