/*
 * Backs an organisation-and-user management screen: it loads every user and then every
 * organisation through the injected service, tracks the selected organisation and the users that
 * belong to it, and runs create, edit, delete and save through that service. Loading is a chain:
 * Loaded requests users, their completion stores LstUserAll and only then requests organisations,
 * whose completion sets LstOrg, which selects the first organisation, which filters LstUser. Popup
 * dialogs share one ChildWindow and answer through CommandEvent messages targeted at
 * "OrgUserMgrVM". The static control fields must be assigned before the grid handlers or
 * tab-switching commands run. TabOrg and TabUser decide how a completed save is applied.
 */
namespace SystemApp.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using CommonSL;
    using Microsoft.Practices.Prism.Commands;
    using Microsoft.Practices.Prism.Events;
    using RIASvc.Services;
    using SystemLib.IServices;
    using RIASvc.Web.EntityModel;
    using SystemApp.Views;

    /// <summary>
    /// 机构用户管理ViewModel
    /// </summary>
    [Export(typeof(OrgUserMgrVM))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OrgUserMgrVM : BaseViewModel
    {
        ///////////////////////////////////////////////////////////////////////
        #region 字段声明

        private IOrgUserSvc _svc;
        /// <summary>
        /// Taken from the shared repository rather than injected; used both to receive popup
        /// replies and to publish requests to the tree, role and image view models.
        /// </summary>
        private IEventAggregator _eventAggregator;
        /// <summary>
        /// These static controls are shared by every instance and are set from outside this class;
        /// the grid handlers and the tab-switching commands use them without null checks, so they
        /// must be assigned before any of those run.
        /// </summary>
        public static DataGrid _orgDataGrid;
        public static DataGrid _userDataGrid;
        public static TabItem _orgTab;
        public static TabItem _userTab;
        public static TabControl _tabControl;

        #endregion

        ///////////////////////////////////////////////////////////////////////
        #region 构造方法

        [ImportingConstructor]
        public OrgUserMgrVM(IOrgUserSvc svc)
        {
            _svc = svc;
            // The CommandEvent subscription below runs on the UI thread, keeps a strong reference
            // to this subscriber, and accepts only messages whose Target is "OrgUserMgrVM", so
            // popups reply by publishing with that target.
            _eventAggregator = EventAggregatorRepository.EventAggregator;
            //订阅切换菜单事件
            _eventAggregator.GetEvent<CommandEvent>().Subscribe(
                CommandEventMethod,
                ThreadOption.UIThread,
                true,
                p => p.Target == "OrgUserMgrVM");
            // Service events are hooked once here; with a Shared creation policy the container
            // hands out one instance, so these handlers stay attached for its lifetime.
            _svc.PropertyChanged += new PropertyChangedEventHandler(svc_PropertyChanged);
            _svc.SaveChangesComplete += new EventHandler<SubmitOperationEventArgs>(svc_SaveChangesComplete);

            // These two completions form the load chain: users arrive first, and their handler is
            // what requests the organisations.
            _svc.GetOrgByComplete += new System.EventHandler<EntityResultsArgs<T_ORG>>(svc_GetOrgByComplete);
            _svc.GetUserByComplete += new System.EventHandler<EntityResultsArgs<T_USER>>(svc_GetUserByComplete);
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////
        #region 命令处理方法

        private void CommandEventMethod(CommandEventPara para)
        {
            // Dispatches popup replies by CommandName; any other name is ignored. Each handled
            // branch closes the shared window, including when the entity is null or not a T_ORG.
            if (para.CommandName == "CloseOrg")
            {
                OpWindow.Close();
            }
            //选择单位 返回
            else if (para.CommandName == "ReturnSelectOrg")
            {
                var selectOrg = para.Entity as T_ORG;
                if (selectOrg != null)
                {
                    // The chosen organisation becomes the parent, so the edited organisation's
                    // level is one below it.
                    OrgCurrent.PARENT_ORG_ID = selectOrg.ORG_ID;
                    OrgCurrent.ParentOrg = selectOrg;
                    // ORG_LEVEL is kept as a string: a parent at "2" gives "3". A null parent
                    // level converts to 0, giving "1".
                    OrgCurrent.ORG_LEVEL = (Convert.ToInt32(selectOrg.ORG_LEVEL) + 1).ToString();
                    // Looks up the code entry whose CODE_NO equals the new level string; the
                    // result is null when the ORG_LEVEL code list has no such entry.
                    OrgCurrent.OrgLevel = CacheSvc.LstSysCode[CommonSL.SysCodeType.ORG_LEVEL].Where(p => p.CODE_NO == OrgCurrent.ORG_LEVEL).FirstOrDefault();
                    // OrgCurrent still holds the same instance, so its own setter would not
                    // notify; raising here makes bindings on the whole object re-read it.
                    RaisePropertyChanged(() => OrgCurrent);
                }
                OpWindow.Close();
            }
            //用户指定所属机构
            else if (para.CommandName == "ReturnSelectOrgToUser")
            {
                var selectOrg = para.Entity as T_ORG;
                if (selectOrg != null)
                {
                    UserCurrent.ORG_ID = selectOrg.ORG_ID;
                    // Org is replaced with the cached organisation instance for the new ORG_ID,
                    // which carries its name; the old Org object is left as it was.
                    UserCurrent.Org = CacheSvc.LstOrg.Where(p => p.ORG_ID == UserCurrent.ORG_ID).FirstOrDefault();
                    RaisePropertyChanged(() => UserCurrent);
                }
                OpWindow.Close();
            }
            else if (para.CommandName == "CloseUserRole")
            {
                OpWindow.Close();
            }
            //选择单位签章图片返回
            else if (para.CommandName == "SelectImageOK")
            {
                var orgSelect = para.Entity as T_ORG;
                if (orgSelect != null)
                {
                    // A different instance goes through the OrgCurrent setter, which refilters
                    // LstUser; when the same instance comes back the setter does nothing, so the
                    // next line raises the change itself to refresh image bindings.
                    OrgCurrent = orgSelect;
                    RaisePropertyChanged(() => OrgCurrent);
                }
                OpWindow.Close();
            }
        }

        /// <summary>
        /// Org load completion: the results are sorted by ORG_CODE and assigned as a new
        /// collection, which makes the first organisation current. On error a message is shown and
        /// LstOrg keeps its previous value.
        /// </summary>
        private void svc_GetOrgByComplete(object sender, EntityResultsArgs<T_ORG> e)
        {
            if (!e.HasError)
            {
                LstOrg = new ObservableCollection<T_ORG>(e.Results.OrderBy(g => g.ORG_CODE));
                return;
            }
            MessageBox.Show(e.Error.Message, "加载出错", MessageBoxButton.OK);
        }

        /// <summary>
        /// User load completion: users sorted by ORG_ID are stored first, making the first one
        /// current, and only then are organisations requested. That order matters because setting
        /// OrgCurrent filters LstUserAll. If the user load fails, the organisation load is never
        /// started.
        /// </summary>
        private void svc_GetUserByComplete(object sender, EntityResultsArgs<T_USER> e)
        {
            if (!e.HasError)
            {
                LstUserAll = new ObservableCollection<T_USER>(e.Results.OrderBy(g => g.ORG_ID));
                _svc.GetOrgByAsync();
                return;
            }
            MessageBox.Show(e.Error.Message, "加载出错", MessageBoxButton.OK);
        }

        /// <summary>
        /// Save completion. On success, TabOrg or TabUser decides whether the change set is read as
        /// organisations or users. Only the first entity of the first non-empty category, checked
        /// as added, then modified, then removed, updates the lists and the log.
        /// </summary>
        private void svc_SaveChangesComplete(object sender, SubmitOperationEventArgs e)
        {
            if (e.HasError)
            {
                MessageBox.Show(e.Error.Message, "保存出错", MessageBoxButton.OK);
            }
            else
            {
                if (TabOrg == "Visible")
                {
                    // When the save fails, nothing is logged and the lists are left unchanged. The
                    // operation log is written only after a successful submit. The lists are gone
                    // once the screen is left.
                    if (e.SubmitOp.ChangeSet.AddedEntities.Count > 0)
                    {
                        // An entity of another type yields null from the cast, so neither the list
                        // nor the log is touched.
                        var addedEntity = e.SubmitOp.ChangeSet.AddedEntities[0] as T_ORG;
                        if (addedEntity != null && this.LstOrg != null && !this.LstOrg.Contains(addedEntity))
                        {
                            // The new organisation is appended without re-sorting. Making it
                            // current refilters LstUser to users with its ORG_ID.
                            this.LstOrg.Add(addedEntity);
                            this.OrgCurrent = addedEntity;
                        }
                        // The log entry is written even when the organisation was already in the
                        // list.
                        if (addedEntity != null) _svc.AddOprtLog("新增机构", "新增的机构内容为：" + addedEntity.ToString());
                    }
                    else if (e.SubmitOp.ChangeSet.ModifiedEntities.Count > 0)
                    {
                        var modifiedEntity = e.SubmitOp.ChangeSet.ModifiedEntities[0] as T_ORG;
                        if (modifiedEntity != null) _svc.AddOprtLog("更新机构", "更新的机构内容为：" + modifiedEntity.ToString());
                    }
                    else if (e.SubmitOp.ChangeSet.RemovedEntities.Count > 0)
                    {
                        var removedEntity = e.SubmitOp.ChangeSet.RemovedEntities[0] as T_ORG;
                        // The list is updated only when the removed instance is present in it;
                        // OrgCurrent is not moved off the removed organisation here.
                        if (removedEntity != null && this.LstOrg != null && this.LstOrg.Contains(removedEntity))
                        {
                            this.LstOrg.Remove(removedEntity);
                        }
                        if (removedEntity != null) _svc.AddOprtLog("删除机构", "删除的机构内容为：" + removedEntity.ToString());
                    }
                    // After any successful save on the organisation tab, the organisation cache is
                    // rebuilt, so later lookups such as the user-organisation pick and the name
                    // refresh below see the change; user saves do not rebuild it.
                    CacheSvc.SetLstOrg();
                }
                else if (TabUser == "Visible")
                {
                    if (e.SubmitOp.ChangeSet.AddedEntities.Count > 0)
                    {
                        var addedEntity = e.SubmitOp.ChangeSet.AddedEntities[0] as T_USER;
                        if (addedEntity != null && this.LstUserAll != null && !this.LstUserAll.Contains(addedEntity))
                        {
                            // The new user goes into both the full list and the currently filtered
                            // list, then becomes the current user.
                            this.LstUserAll.Add(addedEntity);
                            this.LstUser.Add(addedEntity);
                            this.UserCurrent = addedEntity;
                        }
                        if (addedEntity != null) _svc.AddOprtLog("新增用户", "新增的用户内容为：" + addedEntity.ToString());
                    }
                    else if (e.SubmitOp.ChangeSet.ModifiedEntities.Count > 0)
                    {
                        var modifiedEntity = e.SubmitOp.ChangeSet.ModifiedEntities[0] as T_USER;
                        if (modifiedEntity != null && this.LstUserAll != null && this.LstUserAll.Contains(modifiedEntity))
                        {
                            // Copies the cached organisation name for the user's ORG_ID onto the
                            // user's Org object, so a changed organisation shows its name after
                            // saving.
                            modifiedEntity.Org.ORG_NAME = CacheSvc.LstOrg.Where(z => z.ORG_ID == modifiedEntity.ORG_ID).FirstOrDefault().ORG_NAME;
                            this.UserCurrent = modifiedEntity;
                        }
                        // The log text comes from UserCurrent, which the branch above sets to the
                        // modified user when that user is in LstUserAll.
                        if (modifiedEntity != null) _svc.AddOprtLog("更新用户", "更新的用户内容为：" + UserCurrent.ToString());
                    }
                    else if (e.SubmitOp.ChangeSet.RemovedEntities.Count > 0)
                    {
                        var removedEntity = e.SubmitOp.ChangeSet.RemovedEntities[0] as T_USER;
                        if (removedEntity != null && this.LstUserAll != null && this.LstUserAll.Contains(removedEntity))
                        {
                            // Removed from both the full list and the filtered list so the grid
                            // and later refiltering agree.
                            this.LstUserAll.Remove(removedEntity);
                            this.LstUser.Remove(removedEntity);
                        }
                        if (removedEntity != null) _svc.AddOprtLog("删除用户", "删除的用户内容为：" + removedEntity.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors service state: a change in HasChanges makes both save commands raise
        /// CanExecuteChanged for their bound controls, and IsBusy is copied so the view can bind to
        /// it here.
        /// </summary>
        private void svc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "HasChanges":
                    // Reading the command properties creates them if they don't exist yet.
                    this.CommandSaveOrg.RaiseCanExecuteChanged();
                    this.CommandSaveUser.RaiseCanExecuteChanged();
                    break;
                case "IsBusy":
                    this.IsBusy = _svc.IsBusy;
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Public so the view can wire it: a click on the organisation grid shows the organisation
        /// tab and makes the selected row current. With no selection the cast yields null, and a
        /// null OrgCurrent leaves LstUser as it was.
        /// </summary>
        public void orgDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TabOrg = "Visible";
            TabUser = "Collapsed";
            _tabControl.SelectedItem = _orgTab;
            OrgCurrent = _orgDataGrid.SelectedItem as T_ORG;
        }

        /// <summary>
        /// Same pattern for the user grid; UserCurrent may become null when no row is selected.
        /// </summary>
        public void userDataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TabOrg = "Collapsed";
            TabUser = "Visible";
            _tabControl.SelectedItem = _userTab;
            UserCurrent = _userDataGrid.SelectedItem as T_USER;
        }

        #region 机构信息
        ///////////////////////////////////////////////////////////////////////
        #region CommandNewOrg
        private DelegateCommand _commandNewOrg = null;
        /// <summary>
        /// Each command is created on its first read and cached, so bindings always receive the
        /// same instance.
        /// </summary>
        public DelegateCommand CommandNewOrg
        {
            get
            {
                if (this._commandNewOrg == null)
                {
                    this._commandNewOrg = new DelegateCommand(
                        () =>
                        {
                            // Pending edits are discarded before the new organisation is created,
                            // so the next save does not submit leftover changes with it.
                            _svc.RejectChanges();
                            this.OrgCurrent = _svc.CreateOrg();
                            this.IsReadOnly = false;
                            // For organisations the name field stays read-only in edit mode; only
                            // a new user unlocks the name.
                            this.IsReadOnlyName = true;
                            // Switches the image commands into upload mode until a save, cancel or
                            // unload returns them to view mode.
                            this.ImageOprt = "上传图片";
                        });
                }
                return _commandNewOrg;
            }
        }
        #endregion

        #region CommandModifyOrg
        private DelegateCommand _commandModifyOrg = null;
        public DelegateCommand CommandModifyOrg
        {
            get
            {
                if (this._commandModifyOrg == null)
                {
                    this._commandModifyOrg = new DelegateCommand(
                        () =>
                        {
                            // Modify does not replace OrgCurrent; it reverts pending changes and
                            // unlocks the selected organisation for editing in place.
                            this.TabOrg = "Visible";
                            this.TabUser = "Collapsed";
                            _tabControl.SelectedItem = _orgTab;
                            _svc.RejectChanges();
                            this.IsReadOnly = false;
                            this.IsReadOnlyName = true;
                            this.ImageOprt = "上传图片";
                        });
                }
                return _commandModifyOrg;
            }
        }
        #endregion

        #region CommandDeleteOrg
        private DelegateCommand _commandDeleteOrg = null;
        public DelegateCommand CommandDeleteOrg
        {
            get
            {
                if (this._commandDeleteOrg == null)
                {
                    this._commandDeleteOrg = new DelegateCommand(
                        () =>
                        {
                            // With no current organisation nothing happens. After confirmation the
                            // organisation is marked deleted and submitted; removing it from
                            // LstOrg happens in the save completion, and only when the
                            // organisation tab is the visible one.
                            if (this.OrgCurrent == null) return;
                            if (MessageBox.Show("确定要删除该项？", "删除确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                            {
                                _svc.DeleteOrg(this.OrgCurrent);
                                _svc.SaveChangesAsync();
                            }
                        });
                }
                return _commandDeleteOrg;
            }
        }
        #endregion

        #region CommandUserMgr
        private DelegateCommand _commandUserMgr = null;
        public DelegateCommand CommandUserMgr
        {
            get
            {
                if (this._commandUserMgr == null)
                {
                    this._commandUserMgr = new DelegateCommand(
                        () =>
                        {
                            // Only switches to the user tab; no data or edit state changes.
                            this.TabOrg = "Collapsed";
                            this.TabUser = "Visible";
                            _tabControl.SelectedItem = _userTab;
                        });
                }
                return _commandUserMgr;
            }
        }
        #endregion

        #region CommandSaveOrg
        private DelegateCommand _commandSaveOrg = null;
        public DelegateCommand CommandSaveOrg
        {
            get
            {
                if (this._commandSaveOrg == null)
                {
                    this._commandSaveOrg = new DelegateCommand(
                        () =>
                        {
                            // With no pending changes the user is told so and the form goes back
                            // to view mode.
                            if (!_svc.HasChanges)
                            {
                                MessageBox.Show("没有需要保存的修改!");
                                this.IsReadOnly = true;
                                this.IsReadOnlyName = true;
                                this.ImageOprt = "查看大图";
                                return;
                            }
                            else
                            {
                                // An empty or null validation string means the organisation is
                                // valid. When validation fails, nothing is submitted but the form
                                // still returns to view mode, and the invalid edits stay pending
                                // in the service.
                                string strValidate = OrgCurrent.TryValidateObject();
                                if (string.IsNullOrEmpty(strValidate))
                                {
                                    _svc.SaveChangesAsync();
                                }
                                else
                                {
                                    MessageBox.Show("操作出错:" + strValidate);
                                }
                                this.IsReadOnly = true;
                                this.IsReadOnlyName = true;
                                this.ImageOprt = "查看大图";
                            }
                        });
                }
                return _commandSaveOrg;
            }
        }
        #endregion
        #endregion

        #region 用户处理
        ///////////////////////////////////////////////////////////////////////
        #region CommandNewUser
        private DelegateCommand _commandNewUser = null;
        public DelegateCommand CommandNewUser
        {
            get
            {
                if (this._commandNewUser == null)
                {
                    this._commandNewUser = new DelegateCommand(
                        () =>
                        {
                            this.TabOrg = "Collapsed";
                            this.TabUser = "Visible";
                            _tabControl.SelectedItem = _userTab;
                            // Switches to the user tab and discards pending edits before creating
                            // the user, so a save submits only the new user.
                            _svc.RejectChanges();
                            this.UserCurrent = _svc.CreateUser();
                            this.IsReadOnly = false;
                            // Only a new user gets an editable name; modify leaves the name
                            // read-only.
                            this.IsReadOnlyName = false;
                        });
                }
                return _commandNewUser;
            }
        }
        #endregion

        #region CommandModifyUser
        private DelegateCommand _commandModifyUser = null;
        public DelegateCommand CommandModifyUser
        {
            get
            {
                if (this._commandModifyUser == null)
                {
                    this._commandModifyUser = new DelegateCommand(
                        () =>
                        {
                            this.TabOrg = "Collapsed";
                            this.TabUser = "Visible";
                            _tabControl.SelectedItem = _userTab;
                            // Modify keeps the current user and only unlocks fields after
                            // reverting pending changes.
                            _svc.RejectChanges();
                            this.IsReadOnly = false;
                            this.IsReadOnlyName = true;
                        });
                }
                return _commandModifyUser;
            }
        }
        #endregion

        #region CommandDeleteUser
        private DelegateCommand _commandDeleteUser = null;
        public DelegateCommand CommandDeleteUser
        {
            get
            {
                if (this._commandDeleteUser == null)
                {
                    this._commandDeleteUser = new DelegateCommand(
                        () =>
                        {
                            if (this.UserCurrent == null) return;
                            // A user cannot delete their own record: the selected USER_ID is
                            // compared with the logged-in user's UserId before asking for
                            // confirmation.
                            if (this.UserCurrent.USER_ID == UserParam.UserCurrent.UserId)
                            {
                                MessageBox.Show("不能删除本人信息!");
                            }
                            else if (MessageBox.Show("确定要删除该项？", "删除确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                            {
                                // The lists are updated in the save completion, and only when the
                                // user tab is the visible one.
                                _svc.DeleteUser(this.UserCurrent);
                                _svc.SaveChangesAsync();
                            }
                        });
                }
                return _commandDeleteUser;
            }
        }
        #endregion

        #region CommandSaveUser
        private DelegateCommand _commandSaveUser = null;
        public DelegateCommand CommandSaveUser
        {
            get
            {
                if (this._commandSaveUser == null)
                {
                    this._commandSaveUser = new DelegateCommand(
                        () =>
                        {
                            // Same flow as the organisation save, except that the image mode is
                            // left unchanged.
                            if (!_svc.HasChanges)
                            {
                                MessageBox.Show("没有需要保存的修改!");
                                this.IsReadOnly = true;
                                this.IsReadOnlyName = true;
                                return;
                            }
                            else
                            {
                                string strValidate = UserCurrent.TryValidateObject();
                                if (string.IsNullOrEmpty(strValidate))
                                {
                                    _svc.SaveChangesAsync();
                                }
                                else
                                {
                                    MessageBox.Show("操作出错:" + strValidate);
                                }
                                this.IsReadOnly = true;
                                this.IsReadOnlyName = true;
                            }
                        });
                }
                return _commandSaveUser;
            }
        }
        #endregion
        #endregion

        #region CommandCancel
        private DelegateCommand _commandCancel = null;
        public DelegateCommand CommandCancel
        {
            get
            {
                if (this._commandCancel == null)
                {
                    this._commandCancel = new DelegateCommand(
                        () =>
                        {
                            // Reverts every pending change in the service. Only OrgCurrent is
                            // re-announced so its bindings show the reverted values; UserCurrent
                            // is not raised here.
                            _svc.RejectChanges();
                            RaisePropertyChanged(() => OrgCurrent);
                            this.IsReadOnly = true;
                            this.IsReadOnlyName = true;
                            this.ImageOprt = "查看大图";
                        });
                }
                return _commandCancel;
            }
        }
        #endregion

        #region CommandSelectOrg
        private DelegateCommand _commandSelectOrg = null;
        public DelegateCommand CommandSelectOrg
        {
            get
            {
                if (this._commandSelectOrg == null)
                {
                    this._commandSelectOrg = new DelegateCommand(
                        //显示父单位
                        () =>
                        {
                            // The shared window is given the tree view as its content, replacing
                            // whatever the previous popup held.
                            OpWindow.Title = "选择父单位";
                            OpWindow.Content = ViewOrgTree.Value;
                            OpWindow.Show();
                            // Right after Show the window is moved to the "Rollback" visual state;
                            // the LayoutUpdated handler then sends it to "Initial" on later layout
                            // passes.
                            VisualStateManager.GoToState(OpWindow, "Rollback", true);
                            // A fresh T_ORG carries the current parent's id and name, left unset
                            // when there is no parent, plus Remark "OrgUserMgrVM" naming the
                            // requester; CommandEventMethod handles the reply as
                            // "ReturnSelectOrg".
                            T_ORG org = new T_ORG();
                            if (OrgCurrent.ParentOrg != null)
                            {
                                org.ORG_ID = OrgCurrent.ParentOrg.ORG_ID;
                                org.ORG_NAME = OrgCurrent.ParentOrg.ORG_NAME;
                            }
                            org.Remark = "OrgUserMgrVM";
                            _eventAggregator.GetEvent<CommandEvent>().Publish(
                                    new CommandEventPara
                                    {
                                        CommandName = "SelectParentOrg",
                                        Entity = org,
                                        Target = "OrgTreeVM"
                                    });
                        }
                        );
                }
                return _commandSelectOrg;
            }
        }
        #endregion

        #region CommandRole
        private DelegateCommand _commandRole = null;
        public DelegateCommand CommandRole
        {
            get
            {
                if (this._commandRole == null)
                {
                    this._commandRole = new DelegateCommand(
                        //显示用户角色分配
                        MethodEditUserRole
                        );
                }
                return _commandRole;
            }
        }

        private void MethodEditUserRole()
        {
            // No one may assign roles to themselves; otherwise the role view opens with
            // UserCurrent, and a "CloseUserRole" reply just closes the window.
            if (this.UserCurrent.USER_ID == UserParam.UserCurrent.UserId)
            {
                MessageBox.Show("不能给本人分配权限!");
                return;
            }
            OpWindow.Title = "用户角色权限分配";
            OpWindow.Content = ViewUserRoleMgr.Value;
            OpWindow.Show();
            VisualStateManager.GoToState(OpWindow, "Rollback", true);
            _eventAggregator.GetEvent<CommandEvent>().Publish(
                new CommandEventPara
                {
                    CommandName = "EditUserRole",
                    Entity = UserCurrent,
                    Target = "UserRoleMgrVM"
                });
        }
        //通过MEF导入用户角色权限视图
        [Import]
        public Lazy<UserRoleMgr> ViewUserRoleMgr { private get; set; }


        #endregion

        #region CommandOrg
        private DelegateCommand _commandOrg = null;
        public DelegateCommand CommandOrg
        {
            get
            {
                if (this._commandOrg == null)
                {
                    this._commandOrg = new DelegateCommand(
                        MethodSelectOrg
                        );
                }
                return _commandOrg;
            }
        }

        private void MethodSelectOrg()
        {
            // Users cannot change their own organisation. Otherwise an empty T_ORG tagged with
            // Remark is sent to the tree, and CommandEventMethod handles the reply as
            // "ReturnSelectOrgToUser".
            if (this.UserCurrent.USER_ID == UserParam.UserCurrent.UserId)
            {
                MessageBox.Show("不能修改本人所属机构!");
                return;
            }
            OpWindow.Title = "选择用户所属机构";
            OpWindow.Content = ViewOrgTree.Value;
            OpWindow.Show();
            VisualStateManager.GoToState(OpWindow, "Rollback", true);
            T_ORG org = new T_ORG();
            org.Remark = "OrgUserMgrVM";
            _eventAggregator.GetEvent<CommandEvent>().Publish(
            //发布选择事件
            new CommandEventPara
            {
                CommandName = "SelectUserOrg",
                Entity = org,
                Target = "OrgTreeVM"
            });
        }
        //通过MEF导入OrgTree视图
        [Import]
        public Lazy<OrgTree> ViewOrgTree { private get; set; }

        #endregion

        #region 单位签章的操作

        #region CommandImageCorp
        private DelegateCommand _commandImageCorp = null;
        public DelegateCommand CommandImageCorp
        {
            get
            {
                if (this._commandImageCorp == null)
                {
                    this._commandImageCorp = new DelegateCommand(
                        MethodSelectImageCorp
                        );
                }
                return _commandImageCorp;
            }
        }

        /// <summary>
        /// ImageOprt picks the mode: "上传图片", set by new or modify organisation, opens the upload
        /// dialog; "查看大图", set by save, cancel and unload, opens the viewer. With no current
        /// organisation nothing opens. Both paths pass OrgCurrent to the image view model, and
        /// CommandEventMethod handles the upload reply as "SelectImageOK".
        /// </summary>
        private void MethodSelectImageCorp()
        {
            //上传
            if (ImageOprt == "上传图片" && OrgCurrent != null)
            {
                OpWindow.Title = "选择单位签章";
                OpWindow.Content = OrgImage.Value;
                OpWindow.Show();
                VisualStateManager.GoToState(OpWindow, "Rollback", true);
                _eventAggregator.GetEvent<CommandEvent>().Publish(
                //发布选择事件
                new CommandEventPara
                {
                    CommandName = "SelectOrgImageCorp",
                    Entity = OrgCurrent,
                    Target = "OrgImageVM"
                });
            }
            //查看大图
            else if (ImageOprt == "查看大图" && OrgCurrent != null)
            {
                OpWindow.Title = "查看大图";
                OpWindow.Content = OrgImage.Value;
                OpWindow.Show();
                VisualStateManager.GoToState(OpWindow, "Rollback", true);
                _eventAggregator.GetEvent<CommandEvent>().Publish(
                //发布选择事件
                new CommandEventPara
                {
                    CommandName = "ViewOrgImageCorp",
                    Entity = OrgCurrent,
                    Target = "OrgImageVM"
                });
            }
        }
        #endregion

        #region CommandImagePerson
        private DelegateCommand _commandImagePerson = null;
        public DelegateCommand CommandImagePerson
        {
            get
            {
                if (this._commandImagePerson == null)
                {
                    this._commandImagePerson = new DelegateCommand(
                        MethodSelectImagePerson
                        );
                }
                return _commandImagePerson;
            }
        }

        /// <summary>
        /// Same flow as the corporate seal, using the same image view but publishing the
        /// personal-seal command names so the image view model knows which image to handle.
        /// </summary>
        private void MethodSelectImagePerson()
        {
            //上传
            if (ImageOprt == "上传图片" && OrgCurrent != null)
            {
                OpWindow.Title = "选择个人签章";
                OpWindow.Content = OrgImage.Value;
                OpWindow.Show();
                VisualStateManager.GoToState(OpWindow, "Rollback", true);
                _eventAggregator.GetEvent<CommandEvent>().Publish(
                //发布选择事件
                new CommandEventPara
                {
                    CommandName = "SelectOrgImagePerson",
                    Entity = OrgCurrent,
                    Target = "OrgImageVM"
                });
            }
            //查看大图
            else if (ImageOprt == "查看大图" && OrgCurrent != null)
            {
                OpWindow.Title = "查看大图";
                OpWindow.Content = OrgImage.Value;
                OpWindow.Show();
                VisualStateManager.GoToState(OpWindow, "Rollback", true);
                _eventAggregator.GetEvent<CommandEvent>().Publish(
                //发布选择事件
                new CommandEventPara
                {
                    CommandName = "ViewOrgImagePerson",
                    Entity = OrgCurrent,
                    Target = "OrgImageVM"
                });
            }
        }
        #endregion

        //通过MEF导入OrgImage视图
        [Import]
        public Lazy<OrgImage> OrgImage { private get; set; }
        #endregion

        ///////////////////////////////////////////////////////////////////////

        #region 属性处理
        ///////////////////////////////////////////////////////////////////////

        #region LstOrgType
        private List<T_CODE> _lstOrgType = null;
        /// <summary>
        /// Filled from the cached ORG_TYPE system codes on first read and never refreshed
        /// afterwards.
        /// </summary>
        public List<T_CODE> LstOrgType
        {
            get
            {
                if (_lstOrgType == null)
                {
                    _lstOrgType = CacheSvc.LstSysCode[SysCodeType.ORG_TYPE].ToList();
                }
                return _lstOrgType;
            }
        }
        #endregion

        #region LstOrgLevel
        private ObservableCollection<T_CODE> _lstOrgLevel = null;
        /// <summary>
        /// The setter notifies only when a different collection reference is assigned.
        /// </summary>
        public ObservableCollection<T_CODE> LstOrgLevel
        {
            get
            {
                return this._lstOrgLevel;
            }
            set
            {
                if (!object.ReferenceEquals(this._lstOrgLevel, value))
                {
                    this._lstOrgLevel = value;
                    RaisePropertyChanged(() => this.LstOrgLevel);
                }
            }
        }
        #endregion

        #region LstOrg
        private ObservableCollection<T_ORG> _lstOrg = null;
        public System.Collections.ObjectModel.ObservableCollection<T_ORG> LstOrg
        {
            get
            {
                return this._lstOrg;
            }
            // A new collection makes its first item current, which refilters LstUser, before the
            // list change is raised. Assigning null or an empty collection leaves OrgCurrent as it
            // was.
            set
            {
                if (!object.ReferenceEquals(this._lstOrg, value))
                {
                    this._lstOrg = value;
                    if (LstOrg != null && LstOrg.Count() >= 1)
                    {
                        var enumerator = LstOrg.GetEnumerator();
                        enumerator.MoveNext();
                        //取第一项作默认加载项目
                        OrgCurrent = enumerator.Current;
                    }
                    RaisePropertyChanged(() => this.LstOrg);
                }
            }
        }
        #endregion

        #region OrgCurrent
        private T_ORG orgCurrent;
        public T_ORG OrgCurrent
        {
            get
            {
                return orgCurrent;
            }
            set
            {
                // A different non-null organisation rebuilds LstUser from LstUserAll by ORG_ID,
                // and the LstUser setter then picks its first user. This needs LstUserAll to be
                // loaded first, which the load chain ensures. Example: users with ORG_ID 10, 10
                // and 20; selecting organisation 20 leaves one user, and that user becomes
                // current.
                if (!object.ReferenceEquals(orgCurrent, value))
                {
                    orgCurrent = value;
                    // Setting null skips the filter, so LstUser and UserCurrent keep their
                    // previous values.
                    if (orgCurrent != null)
                    {
                        this.LstUser = new ObservableCollection<T_USER>(LstUserAll.Where(p => p.ORG_ID == OrgCurrent.ORG_ID));
                    }
                    RaisePropertyChanged(() => this.OrgCurrent);
                }
            }
        }
        #endregion

        #region 用户列表
        private ObservableCollection<T_USER> _lstUserAll = null;
        public System.Collections.ObjectModel.ObservableCollection<T_USER> LstUserAll
        {
            get
            {
                return this._lstUserAll;
            }
            set
            {
                if (!object.ReferenceEquals(this._lstUserAll, value))
                {
                    this._lstUserAll = value;
                    // After a load the first user by ORG_ID becomes current; that choice is
                    // overridden once organisations arrive and filtering picks again.
                    if (LstUserAll != null && LstUserAll.Count() >= 1)
                    {
                        var enumerator = LstUserAll.GetEnumerator();
                        enumerator.MoveNext();
                        //取第一项作默认加载项目
                        UserCurrent = enumerator.Current;
                    }
                    RaisePropertyChanged(() => this.LstUserAll);
                }
            }
        }
        private ObservableCollection<T_USER> _lstUser = null;
        public System.Collections.ObjectModel.ObservableCollection<T_USER> LstUser
        {
            get
            {
                return this._lstUser;
            }
            set
            {
                if (!object.ReferenceEquals(this._lstUser, value))
                {
                    this._lstUser = value;
                    // When the filtered list is empty, for example for an organisation with no
                    // users, UserCurrent keeps its previous value.
                    if (LstUser != null && LstUser.Count() >= 1)
                    {
                        var enumerator = LstUser.GetEnumerator();
                        enumerator.MoveNext();
                        //取第一项作默认加载项目
                        UserCurrent = enumerator.Current;
                    }
                    RaisePropertyChanged(() => this.LstUser);
                }
            }
        }
        #endregion

        #region UserCurrent
        private T_USER _userCurrent;
        public T_USER UserCurrent
        {
            get
            {
                return _userCurrent;
            }
            set
            {
                // Only a change of instance notifies, so edits made to the same user object must
                // be announced by raising UserCurrent explicitly, as CommandEventMethod does.
                if (!object.ReferenceEquals(_userCurrent, value))
                {
                    _userCurrent = value;
                    RaisePropertyChanged(() => this.UserCurrent);
                }
            }
        }
        #endregion

        #region IsBusy
        private bool _isBusy;
        public bool IsBusy
        {
            get
            {
                return this._isBusy;
            }
            // Private: the value only ever comes from the service's IsBusy through
            // svc_PropertyChanged.
            private set
            {
                if (value != this._isBusy)
                {
                    this._isBusy = value;
                    RaisePropertyChanged(() => this.IsBusy);
                }
            }
        }
        #endregion

        #region IsReadOnly
        /// <summary>
        /// Starts true so the screen opens in view mode; the new and modify commands clear it, and
        /// save, cancel and unload set it again.
        /// </summary>
        private bool _isReadOnly = true;
        public bool IsReadOnly
        {
            get
            {
                return this._isReadOnly;
            }
            private set
            {
                if (value != this._isReadOnly)
                {
                    this._isReadOnly = value;
                    RaisePropertyChanged(() => this.IsReadOnly);
                }
            }
        }
        #endregion

        #region IsReadOnlyName
        /// <summary>
        /// Kept separate from IsReadOnly so the name can stay locked while other fields are
        /// editable; only CommandNewUser sets it to false.
        /// </summary>
        private bool _isReadOnlyName = true;
        public bool IsReadOnlyName
        {
            get
            {
                return _isReadOnlyName;
            }
            private set
            {
                if (value != _isReadOnlyName)
                {
                    _isReadOnlyName = value;
                    RaisePropertyChanged(() => IsReadOnlyName);
                }
            }
        }
        #endregion

        #region TabOrg
        /// <summary>
        /// Holds visibility names as strings. Every assignment in this class sets TabOrg and
        /// TabUser to opposite values, so exactly one of them is "Visible". The save completion
        /// checks TabOrg first.
        /// </summary>
        private string _tabOrg = "Visible";
        public string TabOrg
        {
            get
            {
                return this._tabOrg;
            }
            private set
            {
                if (value != this._tabOrg)
                {
                    this._tabOrg = value;
                    RaisePropertyChanged(() => this.TabOrg);
                }
            }
        }
        #endregion

        #region TabUser
        private string _tabUser = "Collapsed";
        public string TabUser
        {
            get
            {
                return this._tabUser;
            }
            private set
            {
                if (value != this._tabUser)
                {
                    this._tabUser = value;
                    RaisePropertyChanged(() => this.TabUser);
                }
            }
        }
        #endregion

        #region OpWindow
        /// <summary>
        /// One child window is created on first use and reused by every popup, each of which
        /// replaces its Title and Content. The layout handler is attached only once, at creation.
        /// </summary>
        private ChildWindow _opwindow = null;
        public ChildWindow OpWindow
        {
            get
            {
                if (_opwindow == null)
                {
                    _opwindow = new ChildWindow();
                    _opwindow.LayoutUpdated += new EventHandler(opwindow_LayoutUpdated);
                }
                return _opwindow;
            }
        }

        /// <summary>
        /// Runs on layout passes and moves the window to its "Initial" visual state.
        /// </summary>
        private void opwindow_LayoutUpdated(object sender, EventArgs e)
        {
            VisualStateManager.GoToState(OpWindow, "Initial", true);
        }
        #endregion

        /////////////////////////////////////////////////
        #region 操作代码

        public string OprtCode_OrgMgr
        {
            // Operation codes exposed for binding; each getter returns the matching
            // CommonSL.OprtCode.SystemMgr constant.
            get
            {
                return CommonSL.OprtCode.SystemMgr.OrgMgr;
            }
        }
        //用户管理
        public string OprtCode_UserMgr
        {
            get
            {
                return CommonSL.OprtCode.SystemMgr.UserMgr;
            }
        }
        //授权菜单功能
        public string OprtCode_UserRoleSet
        {
            get
            {
                return CommonSL.OprtCode.SystemMgr.UserRoleSet;
            }
        }
        //上传按钮
        private string _imageOprt = "查看大图";
        /// <summary>
        /// A string switch read by both image commands; only "上传图片" and "查看大图" lead to an action,
        /// and any other value makes them do nothing.
        /// </summary>
        public string ImageOprt
        {
            get
            {
                return this._imageOprt;
            }
            private set
            {
                if (value != this._imageOprt)
                {
                    this._imageOprt = value;
                    RaisePropertyChanged(() => ImageOprt);
                }
            }
        }
        #endregion

        #endregion

        ///////////////////////////////////////////////////////////////////////

        #region 其他
        public void Loaded()
        {
            // Starts the load chain. Organisations are requested only from the user-load
            // completion.
            _svc.GetUserByAsync();
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void UnLoaded()
        {
            // Only non-null lists are cleared, so each assignment here raises a change. OrgCurrent
            // and UserCurrent keep their objects, and because the instance is shared the next
            // Loaded call rebuilds the lists with new collections.
            if (this.LstOrg != null) this.LstOrg = null;
            if (this.LstUser != null) this.LstUser = null;
            if (this.LstUserAll != null) this.LstUserAll = null;
            this.IsReadOnly = true;
            this.IsReadOnlyName = true;
            // Resets the image commands to view mode for the next time the screen opens.
            this.ImageOprt = "查看大图";
        }
        #endregion
    }
}
