/*
 * Opens the log screen and reaches into its visual tree for the grid and the tick-all box, so
 * tests can tick rows as a user would. The tests check the default query and a wider time range,
 * paging at twenty rows per page, and deleting one row or the ticked rows along with the log entry
 * each delete writes. They also check export to a tab-separated Unicode file, whose path is handed
 * in through SaveFileDialog.Chosen.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using RIASvc.Web;
using RIASvc.Web.EntityModel;
using SystemApp.ViewModels;
using SystemApp.Views;
using Xunit;
using static SystemApp.Tests.TestShell;

namespace SystemApp.Tests
{
    public class LogMgrTests
    {
        /// <summary>
        /// The tick-all box is the one CheckBox placed directly under LayoutRoot; Single throws if
        /// that panel gains another direct CheckBox.
        /// </summary>
        private static LogMgrVM Open(out DataGrid grid, out CheckBox tickAll)
        {
            var view = Start().Show<LogMgr>();
            grid = (DataGrid)view.FindName("logDataGrid");
            tickAll = ((Grid)view.FindName("LayoutRoot")).Children.OfType<CheckBox>().Single();
            return (LogMgrVM)view.DataContext;
        }

        private static CheckBox Box(DataGrid grid, T_LOGGER row)
        {
            // GetCellContent gives the first column's cell for that row, and FindName picks the
            // cbChoice box out of its template.
            return (CheckBox)grid.Columns[0].GetCellContent(row).FindName("cbChoice");
        }

        [Fact]
        public void LogsAreQueriedDeletedOneByOneOrTickedAndExported()
        {
            DataGrid grid;
            CheckBox tickAll;
            var vm = Open(out grid, out tickAll);
            // By default only rows 6 down to 3 show, newest first; moving TimeStart back six days
            // brings in 2 and 1 as well.
            Assert.Equal(new[] { 6, 5, 4, 3 }, vm.LstLog.Select(l => l.LOG_ID));
            Assert.Equal(1, vm.QueryParams.CurrentPage);

            vm.QueryParams.TimeStart = DateTime.Now.AddDays(-6);
            vm.CommandQuery.Execute();
            Assert.Equal(6, vm.PagerContext.ItemCount);
            Assert.Equal(20, vm.PagerContext.PageSize);
            Assert.Equal(new[] { 6, 5, 4, 3, 2, 1 }, vm.LstLog.Select(l => l.LOG_ID));

            var file = Path.GetTempFileName();
            System.Windows.Controls.SaveFileDialog.Chosen = file;
            vm.CommandExport.Execute();
            // RemoveEmptyEntries drops the empty piece after the last CRLF, so seven lines means
            // the header plus the six listed rows.
            var lines = File.ReadAllText(file, Encoding.Unicode).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal("\"日志ID\"\t\"用户名\"\t\"操作类型\"\t\"操作内容\"\t\"操作时间\"\t\"计算机名\"\t\"计算机IP\"", lines[0]);
            Assert.Equal(7, lines.Length);
            Assert.StartsWith("\"\t6\"\t\"\tadmin\"\t\"登录\"", lines[1]);
            File.Delete(file);

            vm.CurrentEntity = vm.LstLog[0];
            vm.CommandDelete.Execute();
            Assert.DoesNotContain(ServerRows<T_LOGGER>(), l => l.LOG_ID == 6);
            Assert.Equal(5, vm.LstLog.Count);
            Assert.Contains("LOG_ID:6", Assert.Single(Logged("删除操作日志")));

            // Click invokes the protected OnClick through reflection, so the box toggles and its
            // handlers run; after that, every listed row's box is ticked.
            Click(tickAll);
            Assert.All(vm.LstLog, row => Assert.True(Box(grid, row).IsChecked));
            vm.CommandDeleteSelect.Execute();
            Assert.Empty(vm.LstLog);
            // Deleting the ticked rows removes 1 to 5 and writes one batch log row that gives the
            // count, 5.
            Assert.DoesNotContain(ServerRows<T_LOGGER>(), l => l.LOG_ID <= 5);
            Assert.Equal("批量删除的操作日志条数为：5", Assert.Single(Logged("批量删除操作日志")));
        }

        [Fact]
        public void ThePagerCountsEveryRowAndAPageHoldsTheRowsAfterTheOnesBefore()
        {
            // The rows go straight to the server, one minute apart starting 50 minutes ago, so row
            // 44 is the newest.
            var context = new RIAContext();
            DataGrid grid;
            CheckBox tickAll;
            var vm = Open(out grid, out tickAll);
            var first = DateTime.Now.AddMinutes(-50);
            for (int i = 0; i < 45; i++)
                context.GetEntitySet<T_LOGGER>().Add(new T_LOGGER { USER_ID = "admin", OPERATION_NAME = "登录", OPERATION_CONTENT = "第" + i + "条", OPERATION_TIME = first.AddMinutes(i) });
            context.SubmitChanges(null, null);

            vm.QueryParams.TimeStart = DateTime.Now.AddMinutes(-59);
            vm.CommandQuery.Execute();
            // 45 rows at 20 per page make 3 pages holding 20, 20 and 5 rows, and the newest row
            // leads the first page.
            Assert.Equal(45, vm.PagerContext.ItemCount);
            Assert.Equal(3, vm.PagerContext.PageCount);
            Assert.Equal("第44条", vm.LstLog[0].OPERATION_CONTENT);

            // Page index 1 is the second page. Newest first, the first page holds rows 44 down to
            // 25, so this one holds 24 down to 5, which is Range(5, 20) reversed.
            vm.CmdPageIndexChanged.Execute(1);
            Assert.Equal(Enumerable.Range(5, 20).Reverse().Select(i => "第" + i + "条"), vm.LstLog.Select(l => l.OPERATION_CONTENT));
        }

        [Fact]
        public void DeleteSelectedRemovesOnlyTheTickedRows()
        {
            DataGrid grid;
            CheckBox tickAll;
            var vm = Open(out grid, out tickAll);
            // Ticks the rows with ids 6 and 4.
            Box(grid, vm.LstLog[0]).IsChecked = true;
            Box(grid, vm.LstLog[2]).IsChecked = true;

            vm.CommandDeleteSelect.Execute();

            Assert.Equal(new[] { 5, 3 }, vm.LstLog.Select(l => l.LOG_ID));
            // Where keeps only ids up to 6, which leaves out the log rows the delete itself
            // writes.
            Assert.Equal(new[] { 1, 2, 3, 5 }, ServerRows<T_LOGGER>().Select(l => l.LOG_ID).Where(id => id <= 6));
            Assert.Equal("批量删除的操作日志条数为：2", Assert.Single(Logged("批量删除操作日志")));
        }

        [Fact]
        public void ADeleteThatEndsAfterTheScreenIsLeftIsStillLogged()
        {
            var shell = Start();
            var vm = (LogMgrVM)shell.Show<LogMgr>().DataContext;
            vm.CurrentEntity = vm.LstLog[0];
            // The view leaves the region before the delete runs; the log row is still expected.
            shell.Region.Content = null;

            vm.CommandDelete.Execute();

            Assert.DoesNotContain(ServerRows<T_LOGGER>(), l => l.LOG_ID == 6);
            Assert.Contains("LOG_ID:6", Assert.Single(Logged("删除操作日志")));
        }

        [Fact]
        public void AnExportedFieldKeepsItsQuotesAndLosesItsLineBreaks()
        {
            DataGrid grid;
            CheckBox tickAll;
            var vm = Open(out grid, out tickAll);
            // Writes a log row whose content holds quotes and a CRLF; the query then runs up to
            // now so that the new row is included.
            new RIAContext().AddOprtLog("admin", "备注", "他说\"好\"\r\n就走了", null, null);
            vm.QueryParams.TimeEnd = DateTime.Now;
            vm.CommandQuery.Execute();
            var file = Path.GetTempFileName();
            System.Windows.Controls.SaveFileDialog.Chosen = file;

            vm.CommandExport.Execute();

            // Splitting with None keeps empty pieces in place, so index 1 is the first data row.
            var row = File.ReadAllText(file, Encoding.Unicode).Split(new[] { "\r\n" }, StringSplitOptions.None)[1];
            // Inner quotes are doubled and the CRLF is removed, so 他说"好"\r\n就走了 becomes
            // "他说""好""就走了" and the row stays on one line.
            Assert.Equal("\"他说\"\"好\"\"就走了\"", row.Split('\t')[5]);
            File.Delete(file);
        }
    }
}
