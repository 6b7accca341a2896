using System;

namespace SystemLib
{
    /// <summary>
    /// A query of the operation log: the rows whose time lies in [TimeStart, TimeEnd], newest first,
    /// page CurrentPage (1-based) of PageSize rows.
    /// </summary>
    public class LogQueryEntity
    {
        public DateTime TimeStart { get; set; }
        public DateTime TimeEnd { get; set; }
        public int PageSize { get; set; }
        public int CurrentPage { get; set; }
    }
}
