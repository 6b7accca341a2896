/*
 * Drives user upkeep on the org and user screen: placing a user in an org through the tree popup,
 * saving, moving, assigning roles in the user-role popup, and deleting. ChooseOrg opens the tree,
 * selects a named node under the single root and confirms. Other tests check that a failed role
 * load or save leaves stored roles alone and shows a message, and that the tree does nothing until
 * a node is chosen. They also check that a user with no org is refused and that the signed-in user
 * cannot be deleted, moved or given roles.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RIASvc.Services;
using RIASvc.Web;
using RIASvc.Web.EntityModel;
using SystemApp.ViewModels;
using SystemApp.Views;
using Xunit;
using static SystemApp.Tests.TestShell;

namespace SystemApp.Tests
{
    public class UserMgrTests
    {
        private static void ChooseOrg(OrgUserMgrVM vm, string name)
        {
            vm.CommandOrg.Execute();
            // Expects exactly one root and looks only at its direct children.
            var root = OrgTreeVM._treeView.Items.Cast<TreeViewItem>().Single();
            root.Items.Cast<TreeViewItem>().Single(i => (string)i.Header == name).IsSelected = true;
            ((OrgTreeVM)((OrgTree)vm.OpWindow.Content).DataContext).CommandSelect.Execute();
        }

        [Fact]
        public void AUserIsPutInAnOrgAndGivenRoles()
        {
            var vm = (OrgUserMgrVM)Start().Show<OrgUserMgr>().DataContext;

            vm.CommandNewUser.Execute();
            // New switches the user tab's visibility string to "Visible".
            Assert.Equal("Visible", vm.TabUser);
            var user = vm.UserCurrent;
            user.USER_ID = "lisi";
            user.USER_NAME = "李四";
            ChooseOrg(vm, "二大队");
            Assert.False(vm.OpWindow.IsOpen);
            // Choosing 二大队 sets ORG_ID 3 and the Org navigation on the still unsaved user.
            Assert.Equal(3, user.ORG_ID);
            Assert.Equal("二大队", user.Org.ORG_NAME);
            vm.CommandSaveUser.Execute();
            Assert.Equal(3, ServerRows<T_USER>().Single(u => u.USER_ID == "lisi").ORG_ID);
            Assert.Contains(user, vm.LstUser);
            Assert.Single(Logged("新增用户"));

            vm.CommandModifyUser.Execute();
            ChooseOrg(vm, "一大队");
            vm.CommandSaveUser.Execute();
            Assert.Equal(2, ServerRows<T_USER>().Single(u => u.USER_ID == "lisi").ORG_ID);
            Assert.Equal("一大队", user.Org.ORG_NAME);
            // Moving a user leaves the cached org list holding the three seeded orgs in order.
            Assert.Equal(new[] { "市交警支队", "一大队", "二大队" }, CacheSvc.LstOrg.Select(o => o.ORG_NAME));
            Assert.Single(Logged("更新用户"));

            vm.CommandRole.Execute();
            Assert.True(vm.OpWindow.IsOpen);
            var roleView = (UserRoleMgr)vm.OpWindow.Content;
            var roles = (UserRoleMgrVM)roleView.DataContext;
            var grid = (DataGrid)roleView.FindName("dataGrid");
            // Finds the cbChoice box in the first column for the role with that id.
            CheckBox Box(int roleId) { return (CheckBox)grid.Columns[0].GetCellContent(roles.LstRole.Single(r => r.ROLE_ID == roleId)).FindName("cbChoice"); }
            Assert.False(Box(1).IsChecked);
            Assert.False(Box(2).IsChecked);
            Box(2).IsChecked = true;
            roles.CommandSave.Execute();
            Assert.False(vm.OpWindow.IsOpen);
            Assert.Equal(2, ServerRows<T_ASSO_USER_ROLE>().Single(r => r.USER_ID == "lisi").ROLE_ID);
            // Ticking role 2 and saving stores one user-role row for lisi and logs that user's id.
            Assert.Equal("更新的用户ID为：lisi", Assert.Single(Logged("更新用户角色")));

            vm.CommandRole.Execute();
            // Reopening shows role 2 ticked from the stored row, and saving without a change is
            // refused.
            Assert.True(Box(2).IsChecked);
            roles.CommandSave.Execute();
            Assert.Equal("没有需要保存的修改!", MessageBox.LastText);
            roles.CommandCancel.Execute();
            Assert.False(vm.OpWindow.IsOpen);

            vm.CommandDeleteUser.Execute();
            Assert.DoesNotContain(ServerRows<T_USER>(), u => u.USER_ID == "lisi");
            Assert.DoesNotContain(user, vm.LstUser);
            Assert.Single(Logged("删除用户"));
        }

        [Fact]
        public void RolesThatFailToLoadAreNotTakenFromTheUserBeforeAndAFailedSaveIsShown()
        {
            var shell = Start();
            var context = new RIAContext();
            context.GetEntitySet<T_USER>().Add(new T_USER { USER_ID = "lisi", USER_NAME = "李四", ORG_ID = 2 });
            context.SubmitChanges(null, null);
            var vm = (OrgUserMgrVM)shell.Show<OrgUserMgr>().DataContext;
            // zhangsan's roles are loaded first, so that a failed load for lisi would otherwise
            // leave zhangsan's ticks in the grid.
            vm.UserCurrent = vm.LstUserAll.Single(u => u.USER_ID == "zhangsan");
            vm.CommandRole.Execute();
            var roleView = (UserRoleMgr)vm.OpWindow.Content;
            var roles = (UserRoleMgrVM)roleView.DataContext;
            var grid = (DataGrid)roleView.FindName("dataGrid");
            CheckBox Box(int roleId) { return (CheckBox)grid.Columns[0].GetCellContent(roles.LstRole.Single(r => r.ROLE_ID == roleId)).FindName("cbChoice"); }
            roles.CommandCancel.Execute();

            vm.UserCurrent = vm.LstUserAll.Single(u => u.USER_ID == "lisi");
            // The load for lisi fails; ticking role 1 and saving then must store no row for lisi.
            ServerDown(() => vm.CommandRole.Execute());
            Box(1).IsChecked = true;
            roles.CommandSave.Execute();
            Assert.DoesNotContain(ServerRows<T_ASSO_USER_ROLE>(), r => r.USER_ID == "lisi");

            vm.CommandRole.Execute();
            Box(1).IsChecked = true;
            // With the roles loaded, a save while the server is down shows "保存出错！".
            ServerDown(() => roles.CommandSave.Execute());
            Assert.Equal("保存出错！", MessageBox.LastText);
        }

        [Fact]
        public void TheOrgTreeAnswersOnlyOnceANodeIsChosen()
        {
            var vm = (OrgUserMgrVM)Start().Show<OrgUserMgr>().DataContext;
            var user = vm.UserCurrent = vm.LstUserAll.Single(u => u.USER_ID == "zhangsan");

            // Confirming with no node selected leaves the popup open and zhangsan's ORG_ID at 2.
            vm.CommandOrg.Execute();
            ((OrgTreeVM)((OrgTree)vm.OpWindow.Content).DataContext).CommandSelect.Execute();

            Assert.True(vm.OpWindow.IsOpen);
            Assert.Equal(2, user.ORG_ID);
        }

        [Fact]
        public void ANewUserWithoutAnOrgIsRefusedWithTheMessage()
        {
            var vm = (OrgUserMgrVM)Start().Show<OrgUserMgr>().DataContext;

            vm.CommandNewUser.Execute();
            vm.UserCurrent.USER_ID = "sunqi";
            vm.UserCurrent.USER_NAME = "孙七";
            // A user with no org is refused with the message, and nothing reaches the server.
            vm.CommandSaveUser.Execute();

            Assert.Equal("操作出错:请选择所属机构", MessageBox.LastText);
            Assert.DoesNotContain(ServerRows<T_USER>(), u => u.USER_ID == "sunqi");
        }

        [Fact]
        public void TheSignedInUserCanNotBeDeletedMovedOrGivenRoles()
        {
            var vm = (OrgUserMgrVM)Start().Show<OrgUserMgr>().DataContext;
            Assert.Equal("admin", vm.UserCurrent.USER_ID);

            // Each refusal shows its own message and opens no popup, and admin stays on the
            // server.
            vm.CommandDeleteUser.Execute();
            Assert.Equal("不能删除本人信息!", MessageBox.LastText);
            vm.CommandOrg.Execute();
            Assert.Equal("不能修改本人所属机构!", MessageBox.LastText);
            vm.CommandRole.Execute();
            Assert.Equal("不能给本人分配权限!", MessageBox.LastText);

            Assert.False(vm.OpWindow.IsOpen);
            Assert.Contains(ServerRows<T_USER>(), u => u.USER_ID == "admin");
        }
    }
}
