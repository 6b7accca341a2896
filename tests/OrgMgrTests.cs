/*
 * Drives organisation upkeep on the combined org and user screen, using the tree popup it opens to
 * pick a parent. The first test carries one new org through parent choice, insert, update and
 * delete, checking server rows, log rows and the shared CacheSvc.LstOrg after each step. The
 * second test checks how the tree is built from the signed-in user's org. The tree control is read
 * through the static OrgTreeVM._treeView, so the tree built by the latest CommandSelectOrg is the
 * one inspected.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommonSL;
using RIASvc.Services;
using RIASvc.Web;
using RIASvc.Web.EntityModel;
using SystemApp.ViewModels;
using SystemApp.Views;
using Xunit;
using static SystemApp.Tests.TestShell;

namespace SystemApp.Tests
{
    public class OrgMgrTests
    {
        private static TreeViewItem Node(ItemCollection items, string name)
        {
            // Finds the single node with that header among the given items; Single fails on none
            // or on several.
            return items.Cast<TreeViewItem>().Single(i => (string)i.Header == name);
        }

        [Fact]
        public void AnOrgGetsTheParentChosenInTheTreeAndIsKeptLoggedAndCached()
        {
            var vm = (OrgUserMgrVM)Start().Show<OrgUserMgr>().DataContext;
            // The seed has three orgs in code order; the first is selected, and admin is the only
            // user listed under it.
            Assert.Equal(new[] { "001", "001001", "001002" }, vm.LstOrg.Select(o => o.ORG_CODE));
            Assert.Same(vm.LstOrg[0], vm.OrgCurrent);
            Assert.Equal("admin", vm.LstUser.Single().USER_ID);

            vm.CommandNewOrg.Execute();
            var org = vm.OrgCurrent;
            vm.CommandSelectOrg.Execute();
            Assert.True(vm.OpWindow.IsOpen);
            var tree = (OrgTreeVM)((OrgTree)vm.OpWindow.Content).DataContext;
            // Picking 一大队 under 市交警支队 gives the new org parent id 2 and ORG_LEVEL "3", whose code
            // name is 中队.
            Node(Node(OrgTreeVM._treeView.Items, "市交警支队").Items, "一大队").IsSelected = true;
            tree.CommandSelect.Execute();
            Assert.False(vm.OpWindow.IsOpen);
            Assert.Equal(2, org.PARENT_ORG_ID);
            Assert.Equal("一大队", org.ParentOrg.ORG_NAME);
            Assert.Equal("3", org.ORG_LEVEL);
            Assert.Equal("中队", org.OrgLevel.CODE_NAME);

            org.ORG_CODE = "001001001";
            org.ORG_NAME = "一中队";
            vm.CommandSaveOrg.Execute();
            // The server assigns the id, and after the three seeded orgs it is 4.
            Assert.Equal(4, org.ORG_ID);
            Assert.Contains(org, vm.LstOrg);
            Assert.Equal(2, ServerRows<T_ORG>().Single(o => o.ORG_ID == 4).PARENT_ORG_ID);
            Assert.Single(Logged("新增机构"));
            Assert.Contains(CacheSvc.LstOrg, o => o.ORG_NAME == "一中队");

            vm.CommandModifyOrg.Execute();
            org.ORG_NAME = "第一中队";
            vm.CommandSaveOrg.Execute();
            Assert.Equal("第一中队", ServerRows<T_ORG>().Single(o => o.ORG_ID == 4).ORG_NAME);
            Assert.Single(Logged("更新机构"));
            Assert.Contains(CacheSvc.LstOrg, o => o.ORG_NAME == "第一中队");

            vm.CommandSelectOrg.Execute();
            // Cancel closes the tree without touching the parent.
            tree.CommandCancel.Execute();
            Assert.False(vm.OpWindow.IsOpen);

            vm.CommandDeleteOrg.Execute();
            Assert.DoesNotContain(ServerRows<T_ORG>(), o => o.ORG_ID == 4);
            Assert.DoesNotContain(org, vm.LstOrg);
            Assert.Single(Logged("删除机构"));
            Assert.DoesNotContain(CacheSvc.LstOrg, o => o.ORG_ID == 4);

            // After the delete nothing is pending, so the save is refused with the no-changes
            // message.
            vm.CommandSaveOrg.Execute();
            Assert.Equal("没有需要保存的修改!", MessageBox.LastText);
        }

        [Fact]
        public void TheTreeHoldsTheSignedInUsersOrgWithTheOrgsBelowItAndSelectsTheParent()
        {
            var shell = Start();
            var context = new RIAContext();
            // The extra org goes straight to the server, and SetLstOrg reloads the cache before
            // the screen opens, so the tree can show it.
            context.GetEntitySet<T_ORG>().Add(new T_ORG { ORG_CODE = "001001001", ORG_NAME = "一中队", PARENT_ORG_ID = 2, ORG_LEVEL = "3" });
            context.SubmitChanges(null, null);
            CacheSvc.SetLstOrg();
            var vm = (OrgUserMgrVM)shell.Show<OrgUserMgr>().DataContext;
            vm.OrgCurrent = vm.LstOrg.Single(o => o.ORG_NAME == "一中队");

            vm.CommandSelectOrg.Execute();

            var root = Node(OrgTreeVM._treeView.Items, "市交警支队");
            var parent = Node(root.Items, "一大队");
            Assert.Equal(2, root.Items.Count);
            // Editing an org whose parent is 一大队 selects that parent node and expands the root
            // above it.
            Assert.Same(parent, OrgTreeVM._treeView.SelectedItem);
            Assert.True(root.IsExpanded);
            Assert.Equal("一中队", Node(parent.Items, "一中队").Header);

            // Once the signed-in user belongs to org 2, the tree's only root is 一大队, with 一中队
            // under it.
            UserParam.UserCurrent = new UserParam { UserId = "zhangsan", OrgId = 2 };
            vm.CommandSelectOrg.Execute();
            Assert.Equal("一中队", Node(Node(OrgTreeVM._treeView.Items, "一大队").Items, "一中队").Header);
            Assert.Single(OrgTreeVM._treeView.Items);
        }
    }
}
