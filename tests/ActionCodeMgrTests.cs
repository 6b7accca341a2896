/*
 * These tests drive the action-code screen through ActionCodeMgrVM, which is the DataContext of
 * the ActionCodeMgr view once the shell shows it. One test takes a single added code through new,
 * save, modify and save, then modify and cancel, then delete. After each step it checks the list,
 * the server's rows, and that the step left exactly one matching log entry. Another test leaves
 * the screen before saving. A third clicks the grid's header check box twice.
 */
using System.Linq;
using System.Windows.Controls;
using RIASvc.Web.EntityModel;
using SystemApp.ViewModels;
using SystemApp.Views;
using Xunit;
using static SystemApp.Tests.TestShell;

namespace SystemApp.Tests
{
    public class ActionCodeMgrTests
    {
        [Fact]
        public void ActionCodesAreListedAddedChangedAndDeletedWithTheirLog()
        {
            var vm = (ActionCodeMgrVM)Start().Show<ActionCodeMgr>().DataContext;
            Assert.Equal(new[] { 101, 102, 103 }, vm.LstActionCode.Select(a => a.VIO_ACTION_ID));
            Assert.Same(vm.LstActionCode[0], vm.ActionCodeCurrent);
            Assert.Equal(new[] { "超速行驶", "闯红灯", "违法停车" }, vm.LstVioType.Select(c => c.CODE_NAME));
            Assert.Equal(2, vm.LstVioBigType.Count);
            Assert.Equal(2, vm.LstForceType.Count);

            vm.CommandNew.Execute();
            var added = vm.ActionCodeCurrent;
            added.VIO_ACTION_CODE = "1344";
            added.VIO_ACTION_NAME = "机动车违反禁令标志指示的";
            // LstVioType[2] is the third violation type, so the server row must hold "3" as its
            // VIO_TYPE.
            added.VIO_TYPE = vm.LstVioType[2].CODE_NO;
            vm.CommandSave.Execute();
            // The id exists only after the save. The assertion reads it from the very object that
            // was edited, and the next line checks that this same object is in the list.
            Assert.Equal(1001, added.VIO_ACTION_ID);
            Assert.Contains(added, vm.LstActionCode);
            Assert.Equal("3", ServerRows<T_ACTION_CODE>().Single(a => a.VIO_ACTION_ID == 1001).VIO_TYPE);
            Assert.Single(Logged("新增违法代码"));

            vm.CommandModify.Execute();
            added.FORCE_TYPE = "1";
            vm.CommandSave.Execute();
            Assert.Equal("1", ServerRows<T_ACTION_CODE>().Single(a => a.VIO_ACTION_ID == 1001).FORCE_TYPE);
            Assert.Single(Logged("更新违法代码"));

            // Cancel must bring back the saved value 1, not the unsaved 2. This relies on the
            // entity keeping its original values from the first change after the save.
            vm.CommandModify.Execute();
            added.FORCE_TYPE = "2";
            vm.CommandCancel.Execute();
            Assert.Equal("1", added.FORCE_TYPE);

            vm.CommandDelete.Execute();
            Assert.DoesNotContain(ServerRows<T_ACTION_CODE>(), a => a.VIO_ACTION_ID == 1001);
            Assert.DoesNotContain(added, vm.LstActionCode);
            Assert.Single(Logged("删除违法代码"));
        }

        [Fact]
        public void ASaveThatEndsAfterTheScreenIsLeftIsStillLogged()
        {
            var shell = Start();
            var vm = (ActionCodeMgrVM)shell.Show<ActionCodeMgr>().DataContext;
            vm.CommandNew.Execute();
            vm.ActionCodeCurrent.VIO_ACTION_CODE = "1344";
            vm.ActionCodeCurrent.VIO_ACTION_NAME = "机动车违反禁令标志指示的";
            // Emptying the region takes the screen away before the save starts. The save must
            // still reach the server and write one log entry.
            shell.Region.Content = null;

            vm.CommandSave.Execute();

            Assert.Contains(ServerRows<T_ACTION_CODE>(), a => a.VIO_ACTION_CODE == "1344");
            Assert.Single(Logged("新增违法代码"));
        }

        [Fact]
        public void TheHeaderBoxTicksAndClearsEveryRow()
        {
            var view = Start().Show<ActionCodeMgr>();
            var vm = (ActionCodeMgrVM)view.DataContext;
            var grid = (DataGrid)view.FindName("actionCodeDataGrid");
            var header = (CheckBox)grid.Columns[0].Header;
            // Finds cbChoice inside the first column's template cell for one row. Here every row
            // gets a cell, so no row gives null.
            CheckBox Box(T_ACTION_CODE row) { return (CheckBox)grid.Columns[0].GetCellContent(row).FindName("cbChoice"); }

            Click(header);
            Assert.All(vm.LstActionCode, row => Assert.True(Box(row).IsChecked));

            // The header was ticked by the first click, so this second click must clear every row.
            Click(header);
            Assert.All(vm.LstActionCode, row => Assert.False(Box(row).IsChecked));
        }
    }
}
