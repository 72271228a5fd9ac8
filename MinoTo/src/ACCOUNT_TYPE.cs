namespace MinoTo
{
    /// <summary>
    /// Account levels; ACC_NONE (-1) marks no level, since the default value zero is ACC_GROUP.
    /// </summary>
    public enum ACCOUNT_TYPE
    {
        ACC_NONE = -1,
        ACC_GROUP = 0,
        ACC_KOL = 1,
        ACC_AUX = 2,
        ACC_DETAIL = 3,
        ACC_T1 = 4,
        ACC_T2 = 5,
        ACC_T3 = 6,
        ACC_T4 = 7,
    }
}
