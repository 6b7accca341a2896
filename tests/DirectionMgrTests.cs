/*
 * Drives the direction screen's view model through its commands against a freshly seeded server,
 * then checks the server's rows through ServerRows, the log rows through Logged, and the model's
 * list and flags. One test takes a single entry through new, save, modify, cancel and delete. The
 * others check refusals through MessageBox.LastText, a key the server already holds, and a delete
 * that runs after the view has been taken out of the shell's region.
 */
using System;
using System.Linq;
using System.Windows;
using RIASvc.Web.EntityModel;
using SystemApp.ViewModels;
using SystemApp.Views;
using Xunit;
using static SystemApp.Tests.TestShell;

namespace SystemApp.Tests
{
    public class DirectionMgrTests
    {
        [Fact]
        public void DirectionsAreAddedStampedChangedAndDeletedWithTheirLog()
        {
            // The seed holds four directions, 01 to 04, and the view model lists them in that
            // order.
            var vm = (DirectionMgrVM)Start().Show<DirectionMgr>().DataContext;
            Assert.Equal(new[] { "01", "02", "03", "04" }, vm.LstDirection.Select(d => d.DIRECTION));

            vm.CommandNew.Execute();
            Assert.False(vm.IsReadOnlyID);
            // After New the ID field is editable and Opacity reads "1"; once the save succeeds it
            // falls back to "0.1".
            Assert.Equal("1", vm.Opacity);
            var added = vm.CurrentEntity;
            added.DIRECTION = "05";
            added.DIRECTION_NAME = "掉头";
            // Taken before the save so that the stamp the server writes must fall between this
            // moment and the moment after the save; a stamp left over from the seed would fail
            // InRange.
            var before = DateTime.Now;
            vm.CommandSave.Execute();
            var stored = ServerRows<T_DIRECTION>().Single(d => d.DIRECTION == "05");
            Assert.Equal("掉头", stored.DIRECTION_NAME);
            Assert.InRange(stored.UPDATE_TIME.Value, before, DateTime.Now);
            Assert.Contains(added, vm.LstDirection);
            Assert.Single(Logged("新增方向值"));
            Assert.Equal("0.1", vm.Opacity);

            // The commands act on CurrentEntity, so each step selects the entry again; Cancel sets
            // the selection to null.
            vm.CurrentEntity = added;
            vm.CommandModify.Execute();
            Assert.True(vm.IsReadOnlyID);
            added.DIRECTION_NAME = "原地掉头";
            vm.CommandSave.Execute();
            Assert.Equal("原地掉头", ServerRows<T_DIRECTION>().Single(d => d.DIRECTION == "05").DIRECTION_NAME);
            Assert.Contains(Logged("更新方向值"), l => l.Contains("原地掉头"));

            vm.CurrentEntity = added;
            vm.CommandModify.Execute();
            added.DIRECTION_NAME = "改错了";
            // Cancel rolls the unsaved name back to the last saved value, "原地掉头", and clears the
            // selection.
            vm.CommandCancel.Execute();
            Assert.Equal("原地掉头", added.DIRECTION_NAME);
            Assert.Null(vm.CurrentEntity);

            vm.CurrentEntity = added;
            vm.CommandDelete.Execute();
            Assert.DoesNotContain(ServerRows<T_DIRECTION>(), d => d.DIRECTION == "05");
            Assert.DoesNotContain(added, vm.LstDirection);
            Assert.Single(Logged("删除方向值"));
        }

        [Fact]
        public void ModifyWithNothingSelectedAndSaveWithNothingChangedAreRefused()
        {
            var vm = (DirectionMgrVM)Start().Show<DirectionMgr>().DataContext;

            // With nothing selected, Modify only shows a message and leaves the screen read-only.
            vm.CurrentEntity = null;
            vm.CommandModify.Execute();
            Assert.Equal("请选择要修改的项！", MessageBox.LastText);
            Assert.True(vm.IsReadOnly);

            vm.CurrentEntity = vm.LstDirection[0];
            vm.CommandModify.Execute();
            // Saving straight after Modify, with no edit made, is refused, and no update log row
            // is written for 01.
            vm.CommandSave.Execute();
            Assert.Equal("没有需要保存的修改!", MessageBox.LastText);
            Assert.True(vm.IsReadOnly);
            Assert.DoesNotContain(Logged("更新方向值"), l => l.Contains("DIRECTION:01"));
        }

        [Fact]
        public void ADirectionWhoseKeyIsTakenIsRefusedByTheServerAndLeftOut()
        {
            var vm = (DirectionMgrVM)Start().Show<DirectionMgr>().DataContext;

            vm.CommandNew.Execute();
            var added = vm.CurrentEntity;
            added.DIRECTION = "01";
            added.DIRECTION_NAME = "重复";
            // Key 01 already exists, so the server refuses the save with a message that begins
            // "记录已存在". The stored 01 keeps its seeded name, and nothing reaches the list or the
            // log.
            vm.CommandSave.Execute();

            Assert.StartsWith("记录已存在", MessageBox.LastText);
            Assert.Equal("由东向西", ServerRows<T_DIRECTION>().Single(d => d.DIRECTION == "01").DIRECTION_NAME);
            Assert.DoesNotContain(added, vm.LstDirection);
            Assert.Empty(Logged("新增方向值"));

            // The form stays editable after the refusal, so the same entity can take a new key and
            // be saved on the next try.
            Assert.False(vm.IsReadOnly);
            added.DIRECTION = "05";
            vm.CommandSave.Execute();
            Assert.Equal("重复", ServerRows<T_DIRECTION>().Single(d => d.DIRECTION == "05").DIRECTION_NAME);
            Assert.Contains(added, vm.LstDirection);
        }

        [Fact]
        public void ADeleteThatEndsAfterTheScreenIsLeftIsStillLogged()
        {
            var shell = Start();
            var vm = (DirectionMgrVM)shell.Show<DirectionMgr>().DataContext;
            vm.CurrentEntity = vm.LstDirection[3];
            // Clearing the region's content takes the view off screen before the delete runs; the
            // log row must still be written.
            shell.Region.Content = null;

            vm.CommandDelete.Execute();

            Assert.DoesNotContain(ServerRows<T_DIRECTION>(), d => d.DIRECTION == "04");
            Assert.Single(Logged("删除方向值"));
        }
    }
}
