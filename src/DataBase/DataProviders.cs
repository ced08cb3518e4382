namespace Resources.DataBase
{
    /// <summary>
    /// نوع بانک اطلاعاتی
    /// </summary>
    public enum DataProviders
    {
        /// <summary>
        /// The order of these values defines their integer values, so inserting a member changes
        /// any stored numbers.
        /// </summary>
        SqlServer,
        Oracle,
        VfpOleDb,
        OleDB,
        MySql,
        Odbc,
        None
    }
}
