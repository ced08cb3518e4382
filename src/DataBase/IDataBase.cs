using System;
using System.Collections.Generic;
using System.Data;

namespace Resources.DataBase
{
    /// <summary>
    /// اطلاعات بانک اطلاعاتی
    /// </summary>
    public struct DbInfo
    {
        /// <summary>
        /// آپشن های اطلاعات موجود در بانک اطلاعاتی
        /// </summary>
        public enum DbInfoOptions { Size, MaxSize, Type, Name, FullName, All }
    }
    /// <summary>
    /// تعریف عمومی اتصال به بانک اطلاعاتی
    /// </summary>
    public interface IDbEngine
    {
        /// <summary>
        /// نوع بانک اطلاعاتی( ماهیت سمت سرور)
        /// </summary>
        DataProviders Provider { get; set; }
        /// <summary>
        /// رشته اتصال
        /// </summary>
        string ConnectionString { get; set; }
        /// <summary>
        /// کانکشن استفاده شده برای اتصال
        /// </summary>
        IDbConnection Connection { get; }
        /// <summary>
        /// تراکنش جاری
        /// </summary>
        IDbTransaction Transaction { get; }
        /// <summary>
        /// نتایج بازگشت داده شده از کوئری
        /// </summary>
        IDataReader DataReader { get; }
        /// <summary>
        /// آخرین کامند اجراء شده
        /// </summary>
        IDbCommand Command { get; }
        /// <summary>
        /// پارامترهای کوئری
        /// </summary>
        List<IDataParameter> Parameters { get; }
        /// <summary>
        /// دیتا ادپتر
        /// </summary>
        IDbDataAdapter DataAdapter { get; }
        /// <summary>
        /// بازکردن ارتباط با بانک اطلاعاتی
        /// </summary>
        void Open();

        /// <summary>
        /// شروع یک تراکنش
        /// </summary>
        bool BeginTransaction();
        /// <summary>
        /// ثبت تراکنش
        /// </summary>
        bool CommitTransaction();
        /// <summary>
        /// بازگشت از تراکنش
        /// </summary>
        void RollBackTransaction();
        /// <summary>
        /// افزودن پارامتر
        /// </summary>
        void AddParameters(string paramName, object objValue);

        /// <summary>
        /// اجرای کوئری و خواندن نتایج
        /// </summary>
        /// <param name="commandType">نوع کوئری</param>
        /// <param name="commandText">متن کوئری</param>
        IDataReader ExecuteReader(CommandType commandType, string commandText);
        /// <summary>
        /// اجرای کوئری
        /// DataSet نتایج به شیء
        /// </summary>
        /// <param name="commandType">نوع کوئری</param>
        /// <param name="commandText">متن کوئری</param>
        DataSet ExecuteDataSet(CommandType commandType, string commandText);
        /// <summary>
        /// ExecuteScalar returns the first column of the first row.
        /// </summary>
        object ExecuteScalar(CommandType commandType, string commandText);
        /// <summary>
        /// ReturnValue carries the count produced by the command, separately from the success flag
        /// returned by the method.
        /// </summary>
        bool ExecuteNonQuery(CommandType commandType, string commandText, out int ReturnValue);
        /// <summary>
        /// بستن نتایج کوئری
        /// </summary>
        void CloseReader();

        /// <summary>
        /// بستن ارتباط
        /// </summary>
        void Close();
        /// <summary>
        /// نابود سازی شیء
        /// </summary>
        void Dispose();

        /// <summary>
        /// params allows several options to be passed at once, as well as All.
        /// </summary>
        DbInfo GetDbInfo(params DbInfo.DbInfoOptions[] dbInfoOption);
    }
}
