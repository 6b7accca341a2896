/*
 * Drives a role-maintenance screen. It loads roles through the injected IRoleSvc, keeps a list and
 * a current role for binding, and exposes commands for new, modify, delete, save, cancel and
 * opening a role-rights child window. Edits are made on entities the service tracks, and Save and
 * Delete submit them with SaveChangesAsync. Results come back through svc_SaveChangesComplete,
 * which updates the list and writes an operation log entry. A new role with ROLE_ID 0 first gets
 * an ID from SequenceSvc, and only that callback starts the save. Loaded fills the list and
 * UnLoaded clears it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CommonSL;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Events;
using RIASvc.Services;
using RIASvc.Web.EntityModel;
using SystemLib.IServices;
using SystemApp.Views;
using System.ComponentModel;
using System.ServiceModel.DomainServices.Client;
using System.ServiceModel.DomainServices.Client.ApplicationServices;
using System.ServiceModel.Channels;


namespace SystemApp.ViewModels
{
    /// <summary>
    /// With the Shared creation policy the container hands out a single instance, so the current
    /// role and the child window carry over between visits to the screen.
    /// </summary>
    [Export(typeof(RoleMgrVM))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RoleMgrVM : BaseViewModel
    {
        private IRoleSvc _svc;
        /// <summary>
        /// Comes from the static repository, so it is the same aggregator that other view models
        /// publish CommandEvent on.
        /// </summary>
        private IEventAggregator _eventAggregator = EventAggregatorRepository.EventAggregator;
        /// <summary>
        /// Backing field for OpWindow. It is created on first access and reused after that.
        /// </summary>
        private ChildWindow opwindow = null;
        private SequenceSvc _sequenceSvc;
        /// <summary>
        /// The role waiting for a sequence number. MethodSave sets it just before calling GetSeq,
        /// and _sequenceSvc_GetSeqComplete reads it.
        /// </summary>
        private T_ROLE _roleSeq;

        [ImportingConstructor]
        public RoleMgrVM(IRoleSvc svc)
        {
            _svc = svc;
            // The handler runs on the UI thread and keeps a strong subscriber reference. The
            // filter passes only events whose Target is "RoleMgrVM", so commands aimed at other
            // view models never reach CommandEventMethod.
            _eventAggregator.GetEvent<CommandEvent>().Subscribe(
               CommandEventMethod, ThreadOption.UIThread, true,
               p => p.Target == "RoleMgrVM");

            // The service's HasChanges and IsBusy changes are relayed through svc_PropertyChanged.
            _svc.PropertyChanged += new PropertyChangedEventHandler(svc_PropertyChanged);
            _svc.SaveChangesComplete += new EventHandler<SubmitOperationEventArgs>(svc_SaveChangesComplete);
            _svc.GetRoleByComplete += new EventHandler<EntityResultsArgs<T_ROLE>>(svc_GetRoleByComplete);
        }

        /// <summary>
        /// Only "CloseRoleRight" is acted on, by closing the rights window. Any other command name
        /// is ignored.
        /// </summary>
        private void CommandEventMethod(CommandEventPara para)
        {
            if (para.CommandName == "CloseRoleRight")
            {
                OpWindow.Close();
            }
        }

        void svc_GetRoleByComplete(object sender, EntityResultsArgs<T_ROLE> e)
        {
            if (!e.HasError)
            {
                // The collection is replaced as a whole, and the LstRole setter then makes its
                // first role current. On error the old list stays and nothing is shown.
                LstRole = new ObservableCollection<T_ROLE>(e.Results);
            }
        }

        void svc_SaveChangesComplete(object sender, SubmitOperationEventArgs e)
        {
            if (e.HasError)
            {
                // Neither the list nor IsReadOnly changes on error, so the form stays editable for
                // another try.
                MessageBox.Show(e.Error.Message, "保存出错", MessageBoxButton.OK);
            }
            else
            {
                // Only the first entity of each change-set kind is handled, and added entities
                // take priority over modified ones; removed ones are handled as well. A single
                // submit is expected to carry one role change.
                if (e.SubmitOp.ChangeSet.AddedEntities.Count > 0)
                {
                    T_ROLE currentEntity = e.SubmitOp.ChangeSet.AddedEntities[0] as T_ROLE;
                    // The Contains check stops the new role being listed twice if the collection
                    // already holds that instance. There is no list once the screen is left or
                    // when the load failed.
                    if (currentEntity != null && LstRole != null && !LstRole.Contains(currentEntity))
                    {
                        LstRole.Add(currentEntity);
                        CurrentEntity = currentEntity;
                    }
                    if (currentEntity!=null)
                        _svc.AddOprtLog("新增角色", "新增的角色内容为：" + currentEntity.ToString());
                    // The form goes back to read-only even when the list was not updated.
                    IsReadOnly = true;
                }
                else if (e.SubmitOp.ChangeSet.ModifiedEntities.Count > 0)
                {
                    T_ROLE currentEntity = e.SubmitOp.ChangeSet.ModifiedEntities[0] as T_ROLE;
                    if (currentEntity != null)
                        _svc.AddOprtLog("更新角色", "更新的角色内容为：" + currentEntity.ToString());
                    IsReadOnly = true;
                }
                // This is not an else-if, so a change set with both added or modified and removed
                // entities handles both.
                if (e.SubmitOp.ChangeSet.RemovedEntities.Count > 0)
                {
                    T_ROLE currentEntity = e.SubmitOp.ChangeSet.RemovedEntities[0] as T_ROLE;
                    if (currentEntity != null && LstRole != null && LstRole.Contains(currentEntity))
                    {
                        LstRole.Remove(currentEntity);
                    }
                    if (currentEntity != null)
                        _svc.AddOprtLog("删除角色", "删除的角色内容为：" + currentEntity.ToString());
                }
            }
        }

        void svc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "HasChanges":
                    // Lets bound controls re-query the save command whenever pending changes
                    // appear or clear.
                    CommandSave.RaiseCanExecuteChanged();
                    break;
                case "IsBusy":
                    // The setter is private, so the service's busy flag is the only source of this
                    // value.
                    IsBusy = _svc.IsBusy;
                    break;
            }
        }
        #region CommandMethod

        private void _sequenceSvc_GetSeqComplete(InvokeOperation<Int32> e)
        {
            // The fallback ID is the local time as a ten-digit month-day-hour-minute-second
            // number, e.g. 31 Dec 23:59:59 gives 1231235959. The largest value fits in Int32 (max
            // 2147483647). Two saves in the same second get the same ID. The ID goes to the role
            // the request was made for, even if another role has been selected since.
            _sequenceSvc = null;
            if (e.HasError)//ID进度服务失败
                _roleSeq.ROLE_ID = System.Convert.ToInt32(DateTime.Now.ToString("MMddHHmmss"));
            else
                _roleSeq.ROLE_ID = e.Value;
            // The save goes ahead whether the ID came from the sequence service or from the time
            // fallback.
            _svc.SaveChangesAsync();
        }
        /// <summary>
        /// Pending edits are rejected before the new role is created, and the created role becomes
        /// current.
        /// </summary>
        private void MethodNew()
        {
            IsReadOnly = false;
            _svc.RejectChanges();
            CurrentEntity = _svc.CreateRole();

        }
        /// <summary>
        /// Unlocks the form after discarding pending changes, so only edits made from here on get
        /// submitted.
        /// </summary>
        private void MethodModify()
        {
            IsReadOnly = false;
            _svc.RejectChanges();
        }
        /// <summary>
        /// A null current role returns silently. The delete is submitted at once and the role
        /// leaves LstRole only in svc_SaveChangesComplete.
        /// </summary>
        private void MethodDelete()
        {
            if (CurrentEntity == null) return;
            if (MessageBox.Show("确定要删除该项？", "删除确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                _svc.DeleteRole(CurrentEntity);
                _svc.SaveChangesAsync();
            }
        }
        private void MethodSave()
        {
            // With nothing to save, the form is simply returned to read-only.
            if (!_svc.HasChanges)
            {
                MessageBox.Show("没有需要保存的修改!");
                IsReadOnly = true;
                return;
            }
            // TryValidateObject returns error text, and an empty or null result means the role is
            // valid.
            string str = CurrentEntity.TryValidateObject();
            if (string.IsNullOrEmpty(str))
            {
                // A ROLE_ID of 0 marks a role created by MethodNew that has no number yet. It
                // takes the asynchronous sequence path, and the save happens in
                // _sequenceSvc_GetSeqComplete, not here. While that request is pending, another
                // save starts none; the callback clears _sequenceSvc.
                if (CurrentEntity.ROLE_ID == 0)
                {
                    if (_sequenceSvc == null)
                    {
                        _roleSeq = CurrentEntity;
                        //初始化进度服务实例
                        _sequenceSvc = new SequenceSvc();
                        //注册进度服务事件
                        _sequenceSvc.GetSeqComplete += new Action<InvokeOperation<Int32>>(_sequenceSvc_GetSeqComplete);
                        //获取序列
                        _sequenceSvc.GetSeq();
                    }
                }
                else
                    _svc.SaveChangesAsync();
            }
            else
            {
                // The form stays editable so the user can correct the reported errors.
                MessageBox.Show("操作出错:" + str);
                return;
            }
        }
        /// <summary>
        /// Discards every tracked change, including a role created by MethodNew and not yet saved.
        /// </summary>
        private void MethodCancel()
        {
            _svc.RejectChanges();
            IsReadOnly = true;
        }
        /// <summary>
        /// Shows the RoleRightMgr view in the child window, then publishes a "RoleRight" command
        /// carrying the current role to RoleRightMgrVM.
        /// </summary>
        private void MethodRoleRight()
        {
            OpWindow.Title = "角色权限管理";
            OpWindow.Content = ViewRoleRightMgr.Value;
            OpWindow.Show();
            // Sets the "Rollback" state after Show. The LayoutUpdated handler then switches the
            // window to "Initial" on its next layout pass.
            System.Windows.VisualStateManager.GoToState(OpWindow, "Rollback", true);
            _eventAggregator.GetEvent<CommandEvent>().Publish(new CommandEventPara()
            {
                CommandName = "RoleRight",
                Entity = CurrentEntity,
                Target = "RoleRightMgrVM"
            });
        }
        /// <summary>
        /// Runs on every layout pass of the window, not only the first one.
        /// </summary>
        void opwindow_LayoutUpdated(object sender, EventArgs e)
        {
            VisualStateManager.GoToState(OpWindow, "Initial", true);
        }

        /// <summary>
        /// The LayoutUpdated handler is attached once, when the window is first created.
        /// </summary>
        public ChildWindow OpWindow
        {
            get
            {
                if (opwindow == null)
                {
                    opwindow = new ChildWindow();
                    opwindow.LayoutUpdated += new EventHandler(opwindow_LayoutUpdated);

                }
                return opwindow;
            }
        }
        /// <summary>
        /// Imported as Lazy, so the rights view is created only when MethodRoleRight first reads
        /// Value.
        /// </summary>
        [Import]
        public Lazy<RoleRightMgr> ViewRoleRightMgr
        {
            private get;
            set;
        }
        /// <summary>
        /// Each command is created on first access through its property and then cached. None has a
        /// can-execute predicate.
        /// </summary>
        private DelegateCommand _commandNew = null;
        private DelegateCommand _commandModify = null;
        private DelegateCommand _commandDelete = null;
        private DelegateCommand _commandSave = null;
        private DelegateCommand _commandCancel = null;
        private DelegateCommand _commandRight = null;
        public DelegateCommand CommandNew
        {
            get
            {
                if (_commandNew == null)
                {
                    _commandNew = new DelegateCommand(this.MethodNew);
                }
                return _commandNew;
            }
        }
        public DelegateCommand CommandModify
        {
            get
            {
                if (_commandModify == null)
                {
                    _commandModify = new DelegateCommand(this.MethodModify);
                }
                return _commandModify;
            }
        }
        public DelegateCommand CommandDelete
        {
            get
            {
                if (_commandDelete == null)
                {
                    _commandDelete = new DelegateCommand(this.MethodDelete);
                }
                return _commandDelete;
            }
        }
        public DelegateCommand CommandSave
        {
            get
            {
                if (_commandSave == null)
                {
                    _commandSave = new DelegateCommand(this.MethodSave);
                }
                return _commandSave;
            }
        }
        public DelegateCommand CommandCancel
        {
            get
            {
                if (_commandCancel == null)
                {
                    _commandCancel = new DelegateCommand(this.MethodCancel);
                }
                return _commandCancel;
            }
        }
        public DelegateCommand CommandRight
        {
            get
            {
                if (_commandRight == null)
                {
                    _commandRight = new DelegateCommand(this.MethodRoleRight);
                }
                return _commandRight;
            }
        }
        #endregion

        #region Entity Property
        private ObservableCollection<T_ROLE> _lstRole;
        public ObservableCollection<T_ROLE> LstRole
        {
            get { return _lstRole; }
            set
            {
                // Assigning the same collection again raises no notification and does not reset
                // the current role.
                if (!object.ReferenceEquals(_lstRole, value))
                {
                    _lstRole = value;
                    // A non-empty list makes its first role current. A null or empty list leaves
                    // CurrentEntity as it was.
                    if (LstRole != null && LstRole.Count() >= 1)
                    {
                        var enList = LstRole.GetEnumerator();
                        enList.MoveNext();
                        CurrentEntity = enList.Current;
                    }
                    this.RaisePropertyChanged(() => this.LstRole);
                }
            }
        }

        private T_ROLE _currentEntity;
        public T_ROLE CurrentEntity
        {
            get { return _currentEntity; }
            set
            {
                // Reference comparison, so only setting a different role instance raises a
                // notification.
                if (!object.ReferenceEquals(_currentEntity, value))
                {
                    _currentEntity = value;
                    this.RaisePropertyChanged(() => this.CurrentEntity);
                }
            }
        }
        private bool _isBusy;
        public bool IsBusy
        {
            get { return _isBusy; }
            private set
            {
                if (value != _isBusy)
                {
                    _isBusy = value;
                    this.RaisePropertyChanged(() => this.IsBusy);
                }
            }
        }
        /// <summary>
        /// Starts read-only. Only MethodNew and MethodModify switch the form to editing.
        /// </summary>
        private bool _isReadOnly = true;
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            private set
            {
                if (value != _isReadOnly)
                {
                    _isReadOnly = value;
                    this.RaisePropertyChanged(() => this.IsReadOnly);
                }
            }
        }
        /// <summary>
        /// Exposes the OprtCode constants as instance properties so the view can bind to them.
        /// </summary>
        public string OprtCode_RoleMgr { get { return OprtCode.SystemMgr.RoleMgr; } }
        public string OprtCode_RoleRightSet { get { return OprtCode.SystemMgr.RoleRightSet; } }
        #endregion
        /// <summary>
        /// Only starts the load. The list is filled later in svc_GetRoleByComplete.
        /// </summary>
        public void Loaded()
        {
            _svc.GetRoleByAsync();
        }

        /// <summary>
        /// Clearing the list makes svc_SaveChangesComplete skip list updates until the next load.
        /// CurrentEntity keeps its last value.
        /// </summary>
        public void UnLoaded()
        {
            if (LstRole != null)
                LstRole = null;
            IsReadOnly = true;
        }
    }
}
