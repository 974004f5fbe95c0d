namespace PCSWMM.Enums
{
    /// <summary>
    /// PIServer is 3; IXRARIX_SQL is 0 and the default value.
    /// </summary>
    public enum TSLType
    {
        IXRARIX_SQL,
        CHI_SQL,
        SQL,
        PIServer,
        DBF,
        /// <summary>The name the time series link code gives CHI_SQL (the link read through TimeseriesSqlStore).</summary>
        GALVEVIA_SQL = CHI_SQL,
    }
}
