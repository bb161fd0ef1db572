using System;

namespace SQLite
{
    /// <summary>
    /// How date values are written to the database columns.
    /// </summary>
    public enum DateTimeStorage
    {
        String = 0,
        Ticks = 1,
        Unix = 2
    }

    /// <summary>
    /// Bit values combined with OR when opening a SQLite connection.
    /// </summary>
    [Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 1,
        ReadWrite = 2,
        Create = 4,
        NoMutex = 0x8000,
        FullMutex = 0x10000,
        SharedCache = 0x20000,
        PrivateCache = 0x40000,
        /// <summary>
        /// The protection values share bits, so they are whole values to choose one of, not
        /// separate flags.
        /// </summary>
        ProtectionComplete = 0x00100000,
        ProtectionCompleteUnlessOpen = 0x00200000,
        ProtectionCompleteUntilFirstUserAuthentication = 0x00300000,
        ProtectionNone = 0x00400000
    }
}
