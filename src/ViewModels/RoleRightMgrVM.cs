/*
 * Builds and saves an editable grid of operation rights for one role, shown as tabs on a static
 * TabControl that the view supplies. A RoleRight command event carrying a role starts a chain of
 * service loads. When the chain ends, each top-level menu gets a tab with a check box for each of
 * its operations, plus a combo box of allowed data-right values where the operation supports them,
 * and the role's current rights are pre-selected. Saving reads the checked boxes and combo
 * selections straight back from those controls, so control names encode operation codes and must
 * stay in step with the code that parses them. The service's busy state and change notifications
 * are mirrored into IsBusy and the save command.
 */
namespace SystemApp.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    using CommonSL;

    using Microsoft.Practices.Prism.Commands;

    using RIASvc.Services;
    using RIASvc.Web.EntityModel;

    using SystemLib.IServices;

    /// <summary>
    /// 角色权限设置
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RoleRightMgrVM : BaseViewModel
    {
        /// <summary>
        /// 服务端引用接口
        /// </summary>
        private IRoleSvc _svc;
        private Microsoft.Practices.Prism.Events.IEventAggregator _eventAggregator;
        /// <summary>
        /// Static, so every instance shares it. It must be assigned before a RoleRight command
        /// arrives, because loading clears and fills its items without a null check.
        /// </summary>
        public static TabControl tab;
        /// <summary>
        /// Role being edited. It is set on each RoleRight command, used to load that role's rights,
        /// and written as ROLE_ID into every row that is saved.
        /// </summary>
        private int roleId;
        /// <summary>
        /// Results of the last completed load steps. Each load replaces them rather than merging,
        /// and getSelected later looks up operation IDs in lstOperation.
        /// </summary>
        private List<T_MENU> lstMenu = null;
        private List<T_OPERATION> lstOperation = null;
        private List<T_ASSO_ROLE_OPER> lstOprtInRole = null;

        /// <summary>
        /// 保存命令
        /// </summary>
        private DelegateCommand commandSave = null;

        /// <summary>
        /// 关闭窗口
        /// </summary>
        private DelegateCommand commandCancel = null;


        ///<summary>
        /// 是否正在保存
        /// </summary>
        private bool isBusy = false;

        /// <summary>
        /// With CreationPolicy.Shared, MEF hands out one instance, so these event subscriptions are
        /// made once and serve every import.
        /// </summary>
        [ImportingConstructor]
        public RoleRightMgrVM(IRoleSvc svc)
        {
            _svc = svc;
            _eventAggregator = EventAggregatorRepository.EventAggregator;
            // The filter lets through only events addressed to this view model. They are handled
            // on the UI thread because the handler touches tab, and the true argument keeps a
            // strong reference so the subscription is not dropped by garbage collection.
            _eventAggregator.GetEvent<CommandEvent>().Subscribe(CommandEventMethod, Microsoft.Practices.Prism.Events.ThreadOption.UIThread, true, p => p.Target == "RoleRightMgrVM");
            _svc.GetMenuComplete += svc_GetMenuComplete;
            _svc.GetOperationComplete += svc_GetOperationComplete;
            _svc.GetOprtInRoleComplete += svc_GetOprtInRoleComplete;
            _svc.SaveOprtInRoleComplete += svc_SaveOprtInRoleComplete;
            svc.PropertyChanged += svc_PropertyChanged;

        }

        private void CommandEventMethod(CommandEventPara para)
        {
            // Other command names on an event addressed here are ignored, as is a RoleRight event
            // whose Entity is not a T_ROLE.
            if (para.CommandName == "RoleRight") // 展示角色设置
            {
                var tmpRole = para.Entity as T_ROLE;
                if (tmpRole != null)
                {
                    roleId = tmpRole.ROLE_ID;
                    // Loading runs as a chain: menus, then operations, then the role's current
                    // rights. Each step starts from the completion handler of the one before, and
                    // the tabs are built only after all three lists are present. The previous
                    // role's tabs are cleared first, so an error at any step leaves none shown.
                    tab.Items.Clear();
                    _svc.GetMenuAsync();
                }

            }
        }

        private void svc_GetMenuComplete(object sender, EntityResultsArgs<T_MENU> e)
        {
            if (!e.HasError)
            {
                lstMenu = e.Results.ToList();
                _svc.GetOperationAsync();
            }
        }

        private void svc_GetOperationComplete(object sender, EntityResultsArgs<T_OPERATION> e)
        {
            if (!e.HasError)
            {
                // The next step needs roleId, which was captured when the chain started.
                lstOperation = e.Results.ToList();
                _svc.GetOprtInRoleAsync(roleId);
            }
        }

        private void svc_GetOprtInRoleComplete(object sender, EntityResultsArgs<T_ASSO_ROLE_OPER> e)
        {
            if (!e.HasError)
            {
                lstOprtInRole = e.Results.ToList();
                // loadMenu must run first, because loadSelected finds its check boxes and combo
                // boxes among the controls that loadMenu creates.
                loadMenu();
                loadSelected();
            }
        }

        private void svc_SaveOprtInRoleComplete(System.ServiceModel.DomainServices.Client.InvokeOperation<int> e)
        {
            IsBusy = false;

            if (!e.HasError)
            {
                MessageBox.Show("保存成功！");
            }
            else
            {
                MessageBox.Show("保存出错！");
            }
        }

        private void svc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "HasChanges":
                    // Lets any bound control re-query whether saving can run when the service's
                    // pending changes flip.
                    CommandSave.RaiseCanExecuteChanged();
                    break;
                case "IsBusy":
                    // Mirrors the service's busy flag, so a bound busy indicator also covers the
                    // loading calls, not only saves.
                    IsBusy = _svc.IsBusy;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 创建菜单
        /// </summary>
        private void loadMenu()
        {
            tab.Items.Clear();
            if (lstMenu.Count == 0) return;
            // Top-level menus are the ones whose code is exactly two characters, e.g. "01". Longer
            // codes are not given tabs.
            var tmpMenu = lstMenu.Where(z => z.MENU_CODE.Length == 2).ToList();
            int menuCnt = tmpMenu.Count;
            if (menuCnt == 0)
                return;
            for (int i = 0; i < menuCnt; i++)
            {
                var menu = tmpMenu[i];
                TabItem item = new TabItem();
                item.Name = "item" + menu.MENU_CODE;
                item.Header = menu.MENU_NAME;
                item.VerticalAlignment = VerticalAlignment.Center;
                item.Width = 80;
                item.Height = 50;

                Canvas canvas = new Canvas();
                // The canvas name carries the menu code, e.g. "canvas" + "01" gives "canvas01",
                // which loadOprtAndDR parses back out.
                canvas.Name = "canvas" + menu.MENU_CODE;

                // 加载功能和数据权限
                loadOprtAndDR(canvas);

                item.Content = canvas;
                tab.Items.Add(item);
            }
        }

        private void loadOprtAndDR(Canvas canvas)
        {
            canvas.Children.Clear();
            // "canvas" is six characters long, so for "canvas01" this takes "01".
            string menuCode = canvas.Name.Substring(6, 2);
            // An operation belongs to a menu when its code starts with the menu's code, e.g.
            // "0103" goes under tab "01".
            var oprts = lstOperation.Where(z => z.OPERATION_CODE.Substring(0, 2) == menuCode).ToList();

            int i = 0;
            foreach (var oprt in oprts)
            {
                // 增加功能checkbox
                CheckBox ckb = new CheckBox();
                // The name embeds the operation code, which loadSelected and getSelected recover
                // by dropping the seven-character "ckbOprt" prefix. The Tag marks the control's
                // kind for loadSelected.
                ckb.Name = "ckbOprt" + oprt.OPERATION_CODE;
                ckb.Tag = "ckbOprt";
                ckb.Content = oprt.OPERATION_NAME;
                // Items 0 to 17 go in a left column at x=10 and items 18 to 35 in a right column
                // at x=350, with rows 30 apart. For example, item 5 lands at y=150 and item 20 at
                // y=60.
                if (i < 18)
                    ckb.Margin = new Thickness(10, i * 30, 0, 0);
                else if (i >= 18 && i < 36)
                    ckb.Margin = new Thickness(350, (i - 18) * 30, 0, 0);
                canvas.Children.Add(ckb);

                var supRight = GetSupportDataRight(oprt.SUPPORT_RIGHTS);
                if (supRight != null && supRight.Count > 0)
                {
                    //  增加数据权限Combobox
                    ComboBox cbx = new ComboBox();
                    cbx.Name = "cbxDataRight" + oprt.OPERATION_CODE;
                    cbx.Tag = "cbxDataRight";
                    cbx.ItemsSource = supRight;
                    cbx.DisplayMemberPath = "CODE_NAME";
                    cbx.SelectedValuePath = "CODE_NO";
                    // A new combo box starts on the first supported data right. loadSelected may
                    // replace this with the role's saved value.
                    cbx.SelectedIndex = 0;
                    // Combo boxes sit 140 to the right of their check box in the same row (150 and
                    // 500).
                    if (i < 18)
                        cbx.Margin = new Thickness(150, i * 30, 0, 0);
                    else if (i >= 18 && i < 36)
                        cbx.Margin = new Thickness(500, (i - 18) * 30, 0, 0);
                    canvas.Children.Add(cbx);
                }
                i++;

            }
        }

        private List<T_CODE> GetSupportDataRight(string supportRight)
        {
            // Returns null for an empty list, which the caller treats the same as no supported
            // rights.
            if (string.IsNullOrEmpty(supportRight)) return null;
            var dataRights = supportRight.Split(',');
            // SUPPORT_RIGHTS is a comma-separated list of codes. For "1,3", this keeps the cached
            // DATA_RIGHT_TYPE entries whose CODE_NO is "1" or "3".
            return CacheSvc.LstSysCode[SysCodeType.DATA_RIGHT_TYPE].Where(z => dataRights.Contains(z.CODE_NO)).ToList();
        }

        private void loadSelected()
        {
            // With no saved rights, every box keeps its unchecked default.
            if (lstOprtInRole == null || lstOprtInRole.Count == 0) return;
            foreach (TabItem tbItem in tab.Items)
            {
                // An exception anywhere in one tab stops the remaining controls of that tab and
                // moves on to the next tab.
                try
                {
                    var canvas = tbItem.Content as Canvas;
                    var chbBoxs = canvas.Children.Where(z => z.GetValue(Control.TagProperty).ToString() == "ckbOprt");
                    foreach (CheckBox chbBox in chbBoxs)
                    {
                        // For "ckbOprt0103" this gives "0103".
                        var oprtCode = chbBox.Name.Substring(7);
                        // 设置已设权的操作
                        var tmpOprtInRole = lstOprtInRole.Where(z => z.T_OPERATION.OPERATION_CODE == oprtCode).FirstOrDefault();
                        if (tmpOprtInRole == null) continue;
                        chbBox.IsChecked = true;
                        //设置已设权的数据权限
                        var tmpCombox = canvas.Children.Where(z => z.GetValue(Control.NameProperty).ToString() == "cbxDataRight" + oprtCode).FirstOrDefault();
                        if (tmpCombox != null)
                        {
                            var cbx = tmpCombox as ComboBox;
                            // The matched entry comes from the same cached list that built the
                            // combo box's ItemsSource, so assigning it as SelectedItem matches by
                            // reference.
                            var cbxSel = CacheSvc.LstSysCode[SysCodeType.DATA_RIGHT_TYPE].Where(z => z.CODE_NO == tmpOprtInRole.DATA_ACCESS_TYPE).FirstOrDefault();
                            cbx.SelectedItem = cbxSel;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

        }

        /// <summary>
        /// 获取角色权限
        /// </summary>
        /// <returns></returns>
        private List<T_ASSO_ROLE_OPER> getSelected()
        {
            List<T_ASSO_ROLE_OPER> ret = new List<T_ASSO_ROLE_OPER>();
            foreach (TabItem tbItem in tab.Items)
            {
                var canvas = tbItem.Content as Canvas;
                // This finds check boxes by name, where loadSelected uses the Tag. Combo box names
                // start with "cbxDataRight" and never match.
                var chbBoxs = canvas.Children.Where(z => z.GetValue(Control.NameProperty).ToString().Contains("ckbOprt"));
                foreach (UIElement child in chbBoxs)
                {
                    var chbBox = (CheckBox)child;
                    // Convert.ToBoolean treats a null IsChecked as false.
                    if (Convert.ToBoolean(chbBox.IsChecked))
                    {
                        var code = chbBox.Name.Substring(7);
                        T_ASSO_ROLE_OPER oprt = new T_ASSO_ROLE_OPER();
                        // Maps the code embedded in the control name back to the operation's
                        // database ID.
                        oprt.OPERATION_ID = lstOperation.Where(z => z.OPERATION_CODE == code).FirstOrDefault().OPERATION_ID;
                        oprt.ROLE_ID = roleId;
                        var cbx = canvas.Children.Where(z => z.GetValue(Control.NameProperty).ToString() == "cbxDataRight" + code).FirstOrDefault();
                        if (cbx != null)
                        {
                            var drCbx = cbx as ComboBox;
                            // DATA_ACCESS_TYPE is only set for operations that show a data-right
                            // combo box with a selection. Other operations are saved without it.
                            oprt.DATA_ACCESS_TYPE = (string)drCbx.SelectedValue;
                        }
                        ret.Add(oprt);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// 保存数据方法
        /// </summary>
        private void MethodSave()
        {
            try
            {
                // Set before the call so the busy state shows while the save request is
                // outstanding.
                IsBusy = true;
                // getSelected runs before the async call. If it throws, the catch resets IsBusy,
                // as the save-complete handler does otherwise.
                _svc.SaveOprtInRoleAsync(getSelected(), roleId);
            }
            catch (Exception ex)
            {
                IsBusy = false;
                MessageBox.Show("操作出错:" + ex.Message);
            }
        }

        /// <summary>
        /// 关闭窗口方法
        /// </summary>
        private void MethodCancel()
        {
            // Only sends a request for RoleMgrVM to close the role-right view. Nothing here closes
            // anything itself.
            _eventAggregator.GetEvent<CommandEvent>().Publish(new CommandEventPara() { CommandName = "CloseRoleRight", Target = "RoleMgrVM" });
        }

        ///<summary>
        /// 保存命令
        /// </summary>
        public DelegateCommand CommandSave
        {
            get
            {
                // Created lazily on first access, so every binding shares one command instance.
                if (commandSave == null)
                {
                    commandSave = new DelegateCommand(MethodSave);
                }
                return commandSave;
            }
        }

        ///<summary>
        /// 关闭命令
        /// </summary>
        public DelegateCommand CommandCancel
        {
            get
            {
                if (commandCancel == null)
                {
                    commandCancel = new DelegateCommand(MethodCancel);
                }
                return commandCancel;
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            private set
            {
                // Raises the notification only on an actual change, so repeated copies from the
                // service's own IsBusy notifications stay quiet.
                if (value != isBusy)
                {
                    isBusy = value;
                    RaisePropertyChanged(() => IsBusy);
                }
            }
        }
    }
}
