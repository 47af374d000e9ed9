namespace Common
{
    public class DateFormatConst
    {
        /// <summary>
        /// Date and time as SQL Server reads it in a literal.
        /// </summary>
        public const string DBDateTimeFormat = "yyyy-MM-dd HH:mm:ss";
    }
}
