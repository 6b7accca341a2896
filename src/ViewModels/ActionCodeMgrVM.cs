/*
 * Manages the list of action codes: it loads them from the action code service, tracks the
 * selected code, and lets the user create, edit, delete and save codes through Prism commands.
 * Every edit goes through the service's change tracking, and the results come back in the
 * service's events. GetActionCodeByComplete replaces the list. SaveChangesComplete updates the
 * list and writes an operation log entry. A new code whose VIO_ACTION_ID is still 0 first gets an
 * id from a SequenceSvc request, and the save is submitted only in that request's callback.
 * IsReadOnly controls whether the editing controls are locked, and the commands and the save
 * callback switch it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Commands;
using CommonSL;
using SystemLib.IServices;
using RIASvc.Web.EntityModel;
using RIASvc.Services;
using System.Collections.ObjectModel;
using System.ServiceModel.DomainServices.Client;
using System.Linq.Expressions;
using System.ComponentModel;

namespace SystemApp.ViewModels
{
    /// <summary>
    /// MEF builds a new instance for each import because of the NonShared creation policy, so each
    /// screen gets its own state.
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class ActionCodeMgrVM : BaseViewModel
    {
        IActionCodeSvc _svc = null;
        IEventAggregator _eventAggregator = null;
        /// <summary>
        /// Non-null only while a sequence request is outstanding, which makes it the guard
        /// MethodSave checks.
        /// </summary>
        SequenceSvc _sequenceSvc = null;
        /// <summary>
        /// The code that is waiting for its id from the pending sequence request.
        /// </summary>
        T_ACTION_CODE _actionCodeSeq = null;

        [ImportingConstructor]
        public ActionCodeMgrVM(IActionCodeSvc svc)
        {
            this._svc = svc;
            // Subscribed once, for this instance's lifetime, so the handlers below run for every
            // load and submit made on this service.
            this._svc.GetActionCodeByComplete += new EventHandler<EntityResultsArgs<T_ACTION_CODE>>(svc_GetActionCodeByComplete);
            this._svc.SaveChangesComplete += new EventHandler<SubmitOperationEventArgs>(svc_SaveChangesComplete);
            this._svc.PropertyChanged += new PropertyChangedEventHandler(svc_PropertyChanged);
        }

        /// <summary>
        /// Runs when the sequence request finishes. It assigns the id, then submits. The field is
        /// cleared first so that a later save can start a fresh request.
        /// </summary>
        private void _sequenceSvc_GetSeqComplete(InvokeOperation<int> e)
        {
            _sequenceSvc = null;
            // When the sequence call fails, the id falls back to the current time as MMddHHmmss,
            // e.g. 3 Jul 14:05:09 gives 703140509, which still fits in an int. Two saves in the
            // same second would get the same id. The id goes to the code the request was made
            // for, even if another row has been selected since.
            if (e.HasError)
                _actionCodeSeq.VIO_ACTION_ID = Convert.ToInt32(DateTime.Now.ToString("MMddHHmmss"));
            else
                _actionCodeSeq.VIO_ACTION_ID = e.Value;
            // Submits every pending change in the service, not only the code that just got its id.
            this._svc.SaveChangesAsync();
        }

        /// <summary>
        /// A failed load changes nothing, so the previous list and selection stay as they were.
        /// </summary>
        private void svc_GetActionCodeByComplete(object sender, EntityResultsArgs<T_ACTION_CODE> e)
        {
            if (!e.HasError)
            {
                // The list is sorted by ascending id. Assigning a new collection makes the setter
                // select its first element, so after a load the code with the lowest id is
                // selected.
                LstActionCode = new ObservableCollection<T_ACTION_CODE>(e.Results.OrderBy(z => z.VIO_ACTION_ID));
            }
        }

        /// <summary>
        /// On an error, the message is shown and IsReadOnly is left unchanged, so the user can
        /// correct and retry. On success, only the first entity of each category (added, modified,
        /// removed) is looked at, and a submit that has several categories runs several blocks.
        /// </summary>
        private void svc_SaveChangesComplete(object sender, SubmitOperationEventArgs e)
        {
            if (e.HasError)
            {
                MessageBox.Show(e.Error.Message, "保存出错", MessageBoxButton.OK);
            }
            else
            {
                if (e.SubmitOp.ChangeSet.AddedEntities.Count > 0)
                {
                    var p = e.SubmitOp.ChangeSet.AddedEntities[0] as T_ACTION_CODE;
                    // The Contains check keeps the code from being added twice, but the log entry
                    // is written either way. The list is gone once the screen is left.
                    if (p != null && LstActionCode != null && !LstActionCode.Contains(p))
                    {
                        this.LstActionCode.Add(p);
                        // Selects the newly saved code, because MethodNew's entity only joins the
                        // list here, after a successful save.
                        ActionCodeCurrent = p;
                    }
                    if (p != null) this._svc.AddOprtLog("新增违法代码", "新增的违法代码内容为：" + p.ToString());
                    IsReadOnly = true;
                }
                if (e.SubmitOp.ChangeSet.ModifiedEntities.Count > 0)
                {
                    var p = e.SubmitOp.ChangeSet.ModifiedEntities[0] as T_ACTION_CODE;
                    // The update is logged only if the entity is one of the codes in the loaded
                    // list.
                    if (p != null && LstActionCode != null && LstActionCode.Contains(p)) this._svc.AddOprtLog("更新违法代码", "更新的违法代码内容为：" + p.ToString());

                    IsReadOnly = true;
                }
                if (e.SubmitOp.ChangeSet.RemovedEntities.Count > 0)
                {
                    var p = e.SubmitOp.ChangeSet.RemovedEntities[0] as T_ACTION_CODE;
                    if (p != null && LstActionCode != null && LstActionCode.Contains(p))
                    {
                        this.LstActionCode.Remove(p);
                    }
                    if (p != null) this._svc.AddOprtLog("删除违法代码", "删除的违法代码内容为：" + p.ToString());
                }
            }
        }

        /// <summary>
        /// HasChanges makes CommandSave raise CanExecuteChanged so that bound controls re-query it.
        /// IsBusy is copied from the service so the view can bind to this view model alone.
        /// </summary>
        private void svc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "HasChanges":
                    CommandSave.RaiseCanExecuteChanged();
                    break;
                case "IsBusy":
                    IsBusy = _svc.IsBusy;
                    break;
            }
        }

        #region Commands
        private DelegateCommand _commandNew = null;
        /// <summary>
        /// Each command is created on the first get and then cached, so every binding shares one
        /// instance.
        /// </summary>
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

        private DelegateCommand _commandModify = null;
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

        private DelegateCommand _commandDelete = null;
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

        private DelegateCommand _commandSave = null;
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

        private DelegateCommand _commandCancel = null;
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
        #endregion Commands

        /// <summary>
        /// Pending edits are discarded before the new entity is created, so the next save carries
        /// only the new code. The new code reaches the list only when the save succeeds.
        /// </summary>
        private void MethodNew()
        {
            IsReadOnly = false;
            _svc.RejectChanges();
            ActionCodeCurrent = this._svc.CreateActionCode();
        }
        /// <summary>
        /// Unlocks editing of the selected code. Pending changes are discarded first, so leftovers
        /// from an earlier edit are not saved with this one.
        /// </summary>
        private void MethodModify()
        {
            IsReadOnly = false;
            _svc.RejectChanges();
        }
        /// <summary>
        /// Does nothing when no code is selected. After the user confirms, the delete is submitted
        /// at once, and the code leaves the list in svc_SaveChangesComplete.
        /// </summary>
        private void MethodDelete()
        {
            if (ActionCodeCurrent == null) return;
            if (MessageBox.Show("确定要删除该项？", "删除确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                _svc.DeleteActionCode(ActionCodeCurrent);
                _svc.SaveChangesAsync();
            }
        }

        private void MethodSave()
        {
            // With no tracked changes, nothing is validated or sent, and the form goes back to
            // read-only.
            if (!_svc.HasChanges) { MessageBox.Show("没有需要保存的修改!"); IsReadOnly = true; return; }
            // TryValidateObject returns an empty or null string when the entity is valid. Any
            // other text is the error message shown below.
            string result = ActionCodeCurrent.TryValidateObject();
            if (string.IsNullOrEmpty(result))
            {
                // An id of 0 marks a code with no id yet. Its save is deferred to
                // _sequenceSvc_GetSeqComplete. A code that already has an id is saved directly.
                if (ActionCodeCurrent.VIO_ACTION_ID == 0)
                {
                    // While a request is pending, another save starts none. The callback clears
                    // the field, so the next new code creates its own SequenceSvc.
                    if (_sequenceSvc == null)
                    {
                        _actionCodeSeq = ActionCodeCurrent;
                        _sequenceSvc = new SequenceSvc();
                        _sequenceSvc.GetSeqComplete += _sequenceSvc_GetSeqComplete;
                        _sequenceSvc.GetSeq();
                    }
                }
                else
                    _svc.SaveChangesAsync();
            }
            else
            {
                MessageBox.Show("操作出错:" + result);
            }
        }

        /// <summary>
        /// Drops every pending change in the service and locks the form again.
        /// </summary>
        private void MethodCancel()
        {
            _svc.RejectChanges();
            IsReadOnly = true;
        }


        public ObservableCollection<T_CODE> LstVioType
        {
            // These lookup lists are copied from CacheSvc on the first get. Later changes to the
            // cache do not reach this instance.
            get { return _lstVioType ?? (_lstVioType = new ObservableCollection<T_CODE>(CacheSvc.LstSysCode[CommonSL.SysCodeType.VIO_TYPE])); }
        }
        private ObservableCollection<T_CODE> _lstVioType = null;

        public ObservableCollection<T_CODE> LstVioBigType
        {
            get { return _lstVioBigType ?? (_lstVioBigType = new ObservableCollection<T_CODE>(CacheSvc.LstSysCode[CommonSL.SysCodeType.VIO_PRIOR_TYPE])); }
        }
        private ObservableCollection<T_CODE> _lstVioBigType = null;

        public ObservableCollection<T_CODE> LstForceType
        {
            get { return _lstForceType ?? (_lstForceType = new ObservableCollection<T_CODE>(CacheSvc.LstSysCode[CommonSL.SysCodeType.FORCE_TYPE])); }
        }
        private ObservableCollection<T_CODE> _lstForceType = null;

        private ObservableCollection<T_ACTION_CODE> _lstActionCode = null;
        public ObservableCollection<T_ACTION_CODE> LstActionCode
        {
            get
            {
                return _lstActionCode;
            }
            set
            {
                // Only a different collection instance raises the change. Setting the same
                // instance again does nothing.
                if (!object.ReferenceEquals(_lstActionCode, value))
                {
                    _lstActionCode = value;
                    // A null or empty collection leaves ActionCodeCurrent on its previous value.
                    // Otherwise the first element becomes the selection.
                    if (LstActionCode != null && LstActionCode.Count() >= 1)
                    {
                        var iter = LstActionCode.GetEnumerator();
                        iter.MoveNext();
                        ActionCodeCurrent = iter.Current;
                    }
                    RaisePropertyChanged(() => this.LstActionCode);
                }
            }
        }

        private T_ACTION_CODE _actionCodeCurrent;
        public T_ACTION_CODE ActionCodeCurrent
        {
            get
            {
                return _actionCodeCurrent;
            }
            set
            {
                if (!object.ReferenceEquals(_actionCodeCurrent, value))
                {
                    _actionCodeCurrent = value;
                    RaisePropertyChanged(() => this.ActionCodeCurrent);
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
                    RaisePropertyChanged(() => this.IsBusy);
                }
            }
        }

        /// <summary>
        /// Starts as true, so the form is locked until New or Modify is chosen.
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
                    RaisePropertyChanged(() => this.IsReadOnly);
                }
            }
        }

        public string OprtCode_ActionCodeMgr
        {
            // Exposes the operation code for this screen so the view can bind to it.
            get { return OprtCode.SystemMgr.ActionCodeMgr; }
        }

        public void Loaded()
        {
            // Starts the asynchronous load. The list is filled in svc_GetActionCodeByComplete.
            _svc.GetActionCodeByAsync();
        }

        public void UnLoaded()
        {
            // Dropping the list makes the next Loaded supply a new collection, which the setter
            // accepts and selects from.
            if (LstActionCode != null)
                LstActionCode = null;
            IsReadOnly = true;
        }
    }
}
