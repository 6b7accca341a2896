/*
 * These tests drive the code-value screen through CodeMgrVM, which is the DataContext of the shown
 * CodeMgr view. LstCode holds all 15 seeded codes, while LstCode2 lists only the codes of the type
 * picked in CodeTypeCurrent. The tests check that adds and deletes reach both lists and the
 * server's rows, each with one log entry. They also cover three other cases: a save refused for a
 * missing name, codes saved while no type or another type is picked, and a screen opened while the
 * server is down.
 */
using System.Linq;
using System.Windows;
using RIASvc.Web.EntityModel;
using SystemApp.ViewModels;
using SystemApp.Views;
using Xunit;
using static SystemApp.Tests.TestShell;

namespace SystemApp.Tests
{
    public class CodeMgrTests
    {
        [Fact]
        public void CodesAreListedByTypeAddedChangedAndDeletedWithTheirLog()
        {
            var vm = (CodeMgrVM)Start().Show<CodeMgr>().DataContext;
            Assert.Equal(15, vm.LstCode.Count);

            // Picking VIO_TYPE fills LstCode2 with its three codes, and the first of them becomes
            // the current code.
            vm.CodeTypeCurrent = vm.LstCodeType.Single(t => t.CODE_TYPE == "VIO_TYPE");
            Assert.Equal(new[] { "1", "2", "3" }, vm.LstCode2.Select(c => c.CODE_NO));
            Assert.Same(vm.LstCode2[0], vm.CodeCurrent);

            vm.CommandNew.Execute();
            // New leaves read-only mode so the fields can be edited. A successful save returns to
            // read-only mode, as checked after the update below.
            Assert.False(vm.IsReadOnly);
            vm.CodeCurrent.CODE_TYPE = "VIO_TYPE";
            vm.CodeCurrent.CODE_NO = "4";
            vm.CodeCurrent.CODE_NAME = "逆行";
            vm.CommandSave.Execute();
            var added = vm.CodeCurrent;
            Assert.Equal(1001, added.CODE_ID);
            Assert.Contains(added, vm.LstCode);
            Assert.Contains(added, vm.LstCode2);
            Assert.Equal("逆行", ServerRows<T_CODE>().Single(c => c.CODE_ID == 1001).CODE_NAME);
            // The add's single log entry must contain the saved code's ToString text, which ties
            // the entry to this code.
            Assert.Contains(added.ToString(), Assert.Single(Logged("新增代码值")));

            vm.CommandModify.Execute();
            added.CODE_NAME = "机动车逆行";
            vm.CommandSave.Execute();
            Assert.Equal("机动车逆行", ServerRows<T_CODE>().Single(c => c.CODE_ID == 1001).CODE_NAME);
            Assert.Single(Logged("更新代码值"));
            Assert.True(vm.IsReadOnly);

            vm.CommandModify.Execute();
            added.CODE_NAME = "改错了";
            // Cancel must restore the value saved by the update, not the unsaved edit.
            vm.CommandCancel.Execute();
            Assert.Equal("机动车逆行", added.CODE_NAME);

            vm.CommandDelete.Execute();
            Assert.DoesNotContain(ServerRows<T_CODE>(), c => c.CODE_ID == 1001);
            Assert.DoesNotContain(added, vm.LstCode);
            Assert.DoesNotContain(added, vm.LstCode2);
            Assert.Single(Logged("删除代码值"));
        }

        [Fact]
        public void ACodeWithoutItsNameIsRefusedWithTheMessage()
        {
            var vm = (CodeMgrVM)Start().Show<CodeMgr>().DataContext;

            vm.CommandNew.Execute();
            vm.CodeCurrent.CODE_TYPE = "VIO_TYPE";
            vm.CodeCurrent.CODE_NO = "4";
            vm.CommandSave.Execute();

            // The missing CODE_NAME is reported in a message box. The code keeps its unsaved id 0,
            // and the server still holds only its 15 seeded rows.
            Assert.Equal("操作出错:代码名称不能为空", MessageBox.LastText);
            Assert.Equal(0, vm.CodeCurrent.CODE_ID);
            Assert.Equal(15, ServerRows<T_CODE>().Count);
        }

        [Fact]
        public void ACodeSavedBeforeATypeIsPickedOrUnderAnotherTypeIsListedOnlyUnderItsOwn()
        {
            var vm = (CodeMgrVM)Start().Show<CodeMgr>().DataContext;
            // Adds a VIO_TYPE code by new and save. Whatever type is picked, the code must reach
            // LstCode and the server.
            void Add(string no, string name)
            {
                vm.CommandNew.Execute();
                vm.CodeCurrent.CODE_TYPE = "VIO_TYPE";
                vm.CodeCurrent.CODE_NO = no;
                vm.CodeCurrent.CODE_NAME = name;
                vm.CommandSave.Execute();
                Assert.Contains(vm.CodeCurrent, vm.LstCode);
                Assert.Contains(ServerRows<T_CODE>(), c => c.CODE_NAME == name);
            }

            Add("4", "逆行");
            // The first add happened before any type was picked. Now FORCE_TYPE is picked, so the
            // next VIO_TYPE code must stay out of LstCode2.
            vm.CodeTypeCurrent = vm.LstCodeType.Single(t => t.CODE_TYPE == "FORCE_TYPE");
            Add("5", "压线");
            Assert.DoesNotContain(vm.CodeCurrent, vm.LstCode2);
        }

        [Fact]
        public void AFailedLoadIsShownAndPickingATypeThenListsNothing()
        {
            var shell = Start();
            CodeMgrVM vm = null;
            // The screen is shown while the server is down, so its load fails and the failure text
            // must appear in a message box.
            ServerDown(() => vm = (CodeMgrVM)shell.Show<CodeMgr>().DataContext);
            Assert.Equal("No server is running.", MessageBox.LastText);

            // After the failed load, picking a type must leave LstCode2 null rather than an empty
            // list.
            vm.CodeTypeCurrent = vm.LstCodeType[0];
            Assert.Null(vm.LstCode2);
        }
    }
}
