/*
 * Drives role upkeep and the rights popup for a role. The popup builds its tabs at run time, each
 * holding a Canvas of operation check boxes and data-right combo boxes. Tests reach them through
 * the static RoleRightMgrVM.tab and by control names built from operation codes. The tests check
 * role insert, update and delete with their log rows, replacement of a role's rights on save, what
 * shows when rights fail to load, a data right the save clears, and the layout of the generated
 * controls.
 */
using System.Linq;
using System.ServiceModel.DomainServices.Client;
using System.Windows;
using System.Windows.Controls;
using RIASvc.Web;
using RIASvc.Web.EntityModel;
using SystemApp.ViewModels;
using SystemApp.Views;
using Xunit;
using static SystemApp.Tests.TestShell;

namespace SystemApp.Tests
{
    public class RoleMgrTests
    {
        private static UIElement Control(string name)
        {
            // Searches every tab's canvas for the one control with that name; Single fails if the
            // name is missing or repeated.
            return RoleRightMgrVM.tab.Items.Cast<TabItem>().SelectMany(t => ((Canvas)t.Content).Children)
                .Single(c => ((FrameworkElement)c).Name == name);
        }

        [Fact]
        public void RolesAreKeptAndARolesRightsAreReplaced()
        {
            var vm = (RoleMgrVM)Start().Show<RoleMgr>().DataContext;
            Assert.Equal(new[] { "系统管理员", "普通用户" }, vm.LstRole.Select(r => r.ROLE_NAME));

            vm.CommandNew.Execute();
            var added = vm.CurrentEntity;
            added.ROLE_NAME = "审核员";
            vm.CommandSave.Execute();
            // In this seed, the new role gets id 1001 from the server.
            Assert.Equal(1001, added.ROLE_ID);
            Assert.Contains(added, vm.LstRole);
            Assert.Equal("审核员", ServerRows<T_ROLE>().Single(r => r.ROLE_ID == 1001).ROLE_NAME);
            Assert.Contains(Logged("新增角色"), l => l.Contains("审核员"));

            vm.CommandModify.Execute();
            added.REMARK = "审核违法记录";
            vm.CommandSave.Execute();
            Assert.Equal("审核违法记录", ServerRows<T_ROLE>().Single(r => r.ROLE_ID == 1001).REMARK);
            Assert.Single(Logged("更新角色"));

            vm.CommandDelete.Execute();
            Assert.DoesNotContain(ServerRows<T_ROLE>(), r => r.ROLE_ID == 1001);
            Assert.DoesNotContain(added, vm.LstRole);
            Assert.Single(Logged("删除角色"));

            vm.CurrentEntity = vm.LstRole[0];
            vm.CommandRight.Execute();
            Assert.True(vm.OpWindow.IsOpen);
            var rights = (RoleRightMgrVM)((RoleRightMgr)vm.OpWindow.Content).DataContext;
            // Seeded role 1 has 0901 granted, 0908 not granted, and data right "3" on 0905.
            Assert.True(((CheckBox)Control("ckbOprt0901")).IsChecked);
            Assert.False(((CheckBox)Control("ckbOprt0908")).IsChecked);
            Assert.Equal("3", ((ComboBox)Control("cbxDataRight0905")).SelectedValue);

            ((CheckBox)Control("ckbOprt0901")).IsChecked = false;
            ((CheckBox)Control("ckbOprt0908")).IsChecked = true;
            ((ComboBox)Control("cbxDataRight0905")).SelectedIndex = 1;
            rights.CommandSave.Execute();
            Assert.Equal("保存成功！", MessageBox.LastText);
            // After the three changes, role 1's stored rows are exactly these operation:data-right
            // pairs, sorted as strings. An empty part after the colon is a null data right.
            Assert.Equal(new[] { "15:2", "18:", "20:3" }, ServerRows<T_ASSO_ROLE_OPER>().Where(r => r.ROLE_ID == 1)
                .Select(r => r.OPERATION_ID + ":" + r.DATA_ACCESS_TYPE).OrderBy(r => r));

            rights.CommandCancel.Execute();
            Assert.False(vm.OpWindow.IsOpen);
        }

        [Fact]
        public void ASaveThatEndsAfterTheScreenIsLeftIsStillLogged()
        {
            var shell = Start();
            var vm = (RoleMgrVM)shell.Show<RoleMgr>().DataContext;
            vm.CommandNew.Execute();
            vm.CurrentEntity.ROLE_NAME = "审核员";
            // The view leaves the region before the save runs; the insert and its log row are
            // still expected.
            shell.Region.Content = null;

            vm.CommandSave.Execute();

            Assert.Contains(ServerRows<T_ROLE>(), r => r.ROLE_NAME == "审核员");
            Assert.Contains(Logged("新增角色"), l => l.Contains("审核员"));
        }

        [Fact]
        public void RightsThatFailToLoadShowNoneOfTheRoleBefore()
        {
            var vm = (RoleMgrVM)Start().Show<RoleMgr>().DataContext;
            vm.CurrentEntity = vm.LstRole[0];
            vm.CommandRight.Execute();
            Assert.True(((CheckBox)Control("ckbOprt0901")).IsChecked);

            vm.CurrentEntity = vm.LstRole[1];
            // ServerDown clears the host, so loading role 2's rights fails; the tabs must end up
            // empty rather than still showing role 1's boxes.
            ServerDown(() => vm.CommandRight.Execute());

            Assert.Empty(RoleRightMgrVM.tab.Items);
        }

        [Fact]
        public void ARightStoredWithADataRightItsOperationDoesNotOfferIsSavedWithoutOne()
        {
            var shell = Start();
            var context = new RIAContext();
            // Sets data right "1" on operation 20 of role 1 directly on the server before the
            // screen opens.
            context.Load(context.GetQuery<T_ASSO_ROLE_OPER>().Where(r => r.ROLE_ID == 1 && r.OPERATION_ID == 20),
                op => op.Entities.Single().DATA_ACCESS_TYPE = "1", null);
            context.SubmitChanges(null, null);
            var vm = (RoleMgrVM)shell.Show<RoleMgr>().DataContext;
            vm.CurrentEntity = vm.LstRole[0];
            vm.CommandRight.Execute();
            var rights = (RoleRightMgrVM)((RoleRightMgr)vm.OpWindow.Content).DataContext;

            rights.CommandSave.Execute();

            Assert.Equal("保存成功！", MessageBox.LastText);
            Assert.False(rights.IsBusy);
            // Saving without any change writes that row back with a null data right, and IsBusy is
            // false again once the save ends.
            Assert.Null(ServerRows<T_ASSO_ROLE_OPER>().Single(r => r.ROLE_ID == 1 && r.OPERATION_ID == 20).DATA_ACCESS_TYPE);
        }

        [Fact]
        public void EachTwoCharacterMenuGetsATabWithItsOperationsInTwoColumns()
        {
            var vm = (RoleMgrVM)Start().Show<RoleMgr>().DataContext;
            vm.CurrentEntity = vm.LstRole[1];

            vm.CommandRight.Execute();

            // Role 2 gets one tab per menu, named "item" plus the two-character code: 01 and 09.
            Assert.Equal(new[] { "item01", "item09" }, RoleRightMgrVM.tab.Items.Cast<TabItem>().Select(t => t.Name));
            var system = (Canvas)RoleRightMgrVM.tab.Items.Cast<TabItem>().Last().Content;
            Assert.Equal(20, system.Children.OfType<CheckBox>().Count());
            // In the left column at x=10, rows sit 30 apart, so 0918 is at y = 17 × 30 = 510. The
            // box for 0920 is in the second column at x=350, y=30, and its data-right box sits at
            // x=500 on the same row.
            Assert.Equal(new Thickness(10, 17 * 30, 0, 0), ((CheckBox)Control("ckbOprt0918")).Margin);
            Assert.Equal(new Thickness(350, 30, 0, 0), ((CheckBox)Control("ckbOprt0920")).Margin);
            var dataRight = (ComboBox)Control("cbxDataRight0920");
            Assert.Equal(new Thickness(500, 30, 0, 0), dataRight.Margin);
            // The combo lists three codes and shows "1" for this role; 0901 gets no combo at all.
            Assert.Equal(new[] { "本人", "本单位", "本单位及下级" }, dataRight.ItemsSource.Cast<T_CODE>().Select(c => c.CODE_NAME));
            Assert.Equal("1", dataRight.SelectedValue);
            Assert.DoesNotContain(system.Children, c => ((FrameworkElement)c).Name == "cbxDataRight0901");
            Assert.True(((CheckBox)Control("ckbOprt0101")).IsChecked);
        }
    }
}
