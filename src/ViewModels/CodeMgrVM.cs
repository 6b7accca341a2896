/*
 * Maintains codes grouped by code type. Loaded asks the injected ICodeSvc for every code, and the
 * completion event fills LstCode; picking CodeTypeCurrent filters that into LstCode2 and selects
 * its first row. New and Modify drop pending edits and unlock the editor. Save validates
 * CodeCurrent, and a code with CODE_ID 0 first gets an ID from a SequenceSvc before it is
 * submitted. The submit completion then patches both lists, writes an operation log entry and,
 * after an add or a modify, locks the editor again. The service's HasChanges and IsBusy
 * notifications re-query the save command and the busy flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Commands;
using RIASvc.Services;
using RIASvc.Web.EntityModel;
using SystemLib.IServices;
using CommonSL;

namespace SystemApp.ViewModels
{
    /// <summary>
    /// NonShared creation gives every MEF import its own instance, so the lists and edit state
    /// below belong to one screen.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CodeMgrVM : BaseViewModel
    {
        private ICodeSvc _svc;
        private SequenceSvc _sequenceSvc;
        private ObservableCollection<T_CODE_TYPE> _lstCodeType;
        /// <summary>
        /// Every loaded code of all types, sorted by CODE_TYPE; null until the first successful
        /// load and after UnLoaded.
        /// </summary>
        private ObservableCollection<T_CODE> _lstcode;
        /// <summary>
        /// The codes of CodeTypeCurrent only, sorted by CODE_NO; this is the list the selection is
        /// taken from.
        /// </summary>
        private ObservableCollection<T_CODE> _lstcode2;
        private T_CODE_TYPE _codeTypeCurrent;
        private T_CODE _codeCurrent;
        /// <summary>
        /// The new code that an outstanding sequence request will number; it is set in MethodSave
        /// and read in the callback.
        /// </summary>
        private T_CODE _codeSeq;

        private DelegateCommand _commandNew = null;
        private DelegateCommand _commandModify = null;
        private DelegateCommand _commandDelete = null;
        private DelegateCommand _commandSave = null;
        private DelegateCommand _commandCancel = null;
        private bool _isBusy = false;
        /// <summary>
        /// Starts true, so editing stays locked until New or Modify; an add or modify save, Cancel,
        /// an empty Save and UnLoaded lock it again.
        /// </summary>
        private bool _isReadOnly = true;

        [ImportingConstructor]
        public CodeMgrVM(ICodeSvc svc)
        {
            _svc = svc;
            // The handlers are attached once here, and neither Loaded nor UnLoaded detaches them,
            // so they stay active for the life of this instance.
            _svc.GetCodeComplete += new EventHandler<EntityResultsArgs<T_CODE>>(svc_GetCodeComplete);
            _svc.SaveChangesComplete += new EventHandler<SubmitOperationEventArgs>(svc_SaveChangesComplete);
            _svc.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(svc_PropertyChanged);
        }

        /// <summary>
        /// LstCode is replaced by a new collection rather than refilled, so bindings get one change
        /// notice; LstCode2 is not rebuilt here and refreshes only on the next change of
        /// CodeTypeCurrent.
        /// </summary>
        private void svc_GetCodeComplete(object sender, EntityResultsArgs<T_CODE> e)
        {
            // On a failed load the previous list stays in place and the error is shown.
            if (!e.HasError)
                LstCode = new ObservableCollection<T_CODE>(e.Results.OrderBy(g => g.CODE_TYPE));
            else
                System.Windows.MessageBox.Show(e.Error.Message, "加载出错", System.Windows.MessageBoxButton.OK);
        }
        private void svc_SaveChangesComplete(object sender, SubmitOperationEventArgs e)
        {
            // On error nothing is patched or logged and IsReadOnly is left as it is, so the editor
            // stays unlocked.
            if (e.HasError)
            {
                System.Windows.MessageBox.Show(e.Error.Message, "保存出错", System.Windows.MessageBoxButton.OK);
            }
            else
            {
                // Only the first entity of each change set is handled; added entities win over
                // modified ones, and removed ones are handled as well.
                if (e.SubmitOp.ChangeSet.AddedEntities.Count > 0)
                {
                    //保存之后的操作
                    //如果是新增加需要返回id并刷新到datagrid
                    var add = e.SubmitOp.ChangeSet.AddedEntities[0] as T_CODE;
                    // Contains guards against adding the same entity twice if this submit result
                    // is seen again; the lists are gone once the screen is left. The shown list
                    // takes only a code of the picked type.
                    if (add != null && LstCode != null && !LstCode.Contains(add))
                    {
                        LstCode.Add(add); 
                        // The new code is appended at the end rather than placed by CODE_NO, and
                        // LstCode is not re-sorted by CODE_TYPE until the next load.
                        if (LstCode2 != null && add.CODE_TYPE == CodeTypeCurrent.CODE_TYPE) LstCode2.Add(add);
                        // Selecting the saved entity keeps the editor on the row just created.
                        CodeCurrent = add;
                    }

                    //操作日志记录
                    if (add != null) _svc.AddOprtLog("新增代码值", "新增的代码内容为：" + add.ToString());
                    IsReadOnly = true;
                }
                else if (e.SubmitOp.ChangeSet.ModifiedEntities.Count > 0)
                {
                    var modify = e.SubmitOp.ChangeSet.ModifiedEntities[0] as T_CODE;
                    //操作日志记录
                    if (modify != null) _svc.AddOprtLog("更新代码值", "更新的代码内容为：" + modify.ToString());
                    IsReadOnly = true;
                }
                // Unlike the add and modify branches, a deletion leaves IsReadOnly unchanged.
                if (e.SubmitOp.ChangeSet.RemovedEntities.Count > 0)
                {
                    var del = e.SubmitOp.ChangeSet.RemovedEntities[0] as T_CODE;
                    if (del != null && LstCode != null && LstCode.Contains(del))
                    {
                        LstCode.Remove(del); 
                        // Remove is called without checking membership; for a code of another type
                        // it finds nothing and returns false.
                        if (LstCode2 != null) LstCode2.Remove(del);
                    }
                    //操作日志记录
                    if (del != null) _svc.AddOprtLog("删除代码值", "删除的代码内容为：" + del.ToString());
                }
            }
        }
        /// <summary>
        /// Only HasChanges and IsBusy are handled, and other property names are ignored; IsBusy is
        /// copied so the view can bind to it.
        /// </summary>
        private void svc_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "HasChanges":
                    CommandSave.RaiseCanExecuteChanged(); break;
                case "IsBusy":
                    IsBusy = _svc.IsBusy;
                    break;
            }
        }

        private void MethodNew()
        {
            // RejectChanges runs before CreateCode, so unsaved edits to the previous selection are
            // dropped before the new code is created and selected.
            IsReadOnly = false;
            _svc.RejectChanges();
            CodeCurrent = _svc.CreateCode();
        }
        private void MethodModify()
        {
            // Only unlocks the editor for the current CodeCurrent after dropping unsaved edits;
            // nothing is fetched or copied.
            IsReadOnly = false;
            _svc.RejectChanges();
        }
        private void MethodDelete()
        {
            if (CodeCurrent == null) return;
            // The delete is submitted right after OK, with no separate Save step; Cancel in the
            // dialog leaves everything untouched.
            if (System.Windows.MessageBox.Show("确定要删除该项？", "删除确认", System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.OK)
            {
                _svc.DeleteCode(CodeCurrent);
                _svc.SaveChangesAsync();
            }
        }
        private void MethodSave()
        {
            //没有改变就退出
            if (!_svc.HasChanges)
            {
                System.Windows.MessageBox.Show("没有需要保存的修改!");
                // An empty save still leaves edit mode, as Cancel does.
                IsReadOnly = true;
                return;
            }

            // A null or empty result means CodeCurrent is valid; any other text is the error shown
            // in the else branch.
            var result = CodeCurrent.TryValidateObject();
            if (string.IsNullOrEmpty(result))
            {
                // CODE_ID 0 marks a code without an ID, which is numbered by the sequence service
                // before any submit; a code that has an ID is submitted at once.
                if (CodeCurrent.CODE_ID == 0)
                {
                    // While a sequence request is pending, another save starts none; the callback
                    // clears the field, so the next new code builds a fresh sequence service.
                    if (_sequenceSvc == null)
                    {
                        _codeSeq = CodeCurrent;
                        _sequenceSvc = new SequenceSvc();
                        // The handler is attached to this fresh instance, which is dropped after
                        // one reply, so each request has exactly one subscription.
                        _sequenceSvc.GetSeqComplete += new Action<System.ServiceModel.DomainServices.Client.InvokeOperation<int>>(_sequenceSvc_GetSeqComplete);
                        _sequenceSvc.GetSeq();
                    }
                }
                else
                    _svc.SaveChangesAsync();
            }
            else
            {
                System.Windows.MessageBox.Show("操作出错:" + result);
            }
        }

        /// <summary>
        /// The save is delayed until this callback so that the new code carries its CODE_ID when
        /// submitted. The ID goes to the code the request was made for, even if another row has
        /// been selected since.
        /// </summary>
        private void _sequenceSvc_GetSeqComplete(System.ServiceModel.DomainServices.Client.InvokeOperation<int> e)
        {
            _sequenceSvc = null;
            // On failure the ID is the local time written as MMddHHmmss; the largest such number,
            // 1231235959, is below Int32.MaxValue, and a leading zero in the month is lost in the
            // conversion, so month 03 yields a nine-digit ID.
            if (e.HasError)
                _codeSeq.CODE_ID = Convert.ToInt32(DateTime.Now.ToString("MMddHHmmss"));
            else
                _codeSeq.CODE_ID = e.Value;

            // Submission happens only now that the ID is set; svc_SaveChangesComplete then adds
            // the code to the lists and logs it.
            _svc.SaveChangesAsync();
        }
        private void MethodCancel()
        {
            // CodeCurrent is not reset, so it still refers to the code that was selected or
            // created before.
            _svc.RejectChanges();
            IsReadOnly = true;
        }

        #region property

        /// <summary>
        /// Each command is created lazily on first read and then reused, so bindings and
        /// RaiseCanExecuteChanged act on one instance.
        /// </summary>
        public DelegateCommand CommandNew
        {
            get
            {
                if (_commandNew == null)
                {
                    _commandNew = new DelegateCommand(MethodNew);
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
                    _commandModify = new DelegateCommand(MethodModify);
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
                    _commandDelete = new DelegateCommand(MethodDelete);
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
                    _commandSave = new DelegateCommand(MethodSave);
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
                    _commandCancel = new DelegateCommand(MethodCancel);
                }
                return _commandCancel;
            }
        }

        public ObservableCollection<T_CODE_TYPE> LstCodeType
        {
            get
            {
                if (_lstCodeType == null)
                {
                    // The cached CacheSvc.LstCodeType2 items are copied into a new collection, so
                    // adding or removing here leaves the cache as it was.
                    _lstCodeType = new ObservableCollection<T_CODE_TYPE>(RIASvc.Services.CacheSvc.LstCodeType2);
                }
                return _lstCodeType;
            }
            set
            {
                // The setters compare by reference, so assigning an equal but distinct collection
                // or entity still raises a change.
                if (!ReferenceEquals(_lstCodeType, value))
                {
                    _lstCodeType = value;
                    RaisePropertyChanged(() => LstCodeType);
                }
            }
        }

        public ObservableCollection<T_CODE> LstCode
        {
            get
            {
                return _lstcode;
            }
            set
            {
                if (!ReferenceEquals(_lstcode, value))
                {
                    _lstcode = value;
                    RaisePropertyChanged(() => LstCode);
                }
            }
        }

        public ObservableCollection<T_CODE> LstCode2
        {
            get
            {
                return _lstcode2;
            }
            set
            {
                if (!ReferenceEquals(_lstcode2, value))
                {
                    _lstcode2 = value;

                    // Replacing the filtered list selects its first item.
                    if (LstCode2 != null && LstCode2.Count() >= 1)
                    {
                        // When the new list is null or empty, CodeCurrent keeps its previous
                        // value.
                        var ie = LstCode2.GetEnumerator();
                        ie.MoveNext();
                        CodeCurrent = ie.Current;
                    }

                    RaisePropertyChanged(() => LstCode2);
                }
            }
        }

        public T_CODE_TYPE CodeTypeCurrent
        {
            get
            {
                return _codeTypeCurrent;
            }
            set
            {
                if (!ReferenceEquals(_codeTypeCurrent, value))
                {
                    _codeTypeCurrent = value;
                    // Before the codes have loaded, or after a failed load, there is nothing to
                    // list.
                    if (_codeTypeCurrent != null && LstCode != null)
                    {
                        // For example, with codes of types A and B loaded, picking B lists only
                        // the B codes by CODE_NO, and the LstCode2 setter then selects the first
                        // of them.
                        LstCode2 = new ObservableCollection<T_CODE>(LstCode.Where(z => z.CODE_TYPE == _codeTypeCurrent.CODE_TYPE).OrderBy(p => p.CODE_NO));
                    }

                    RaisePropertyChanged(() => CodeTypeCurrent);
                }
            }
        }

        public T_CODE CodeCurrent
        {
            get
            {
                return _codeCurrent;
            }
            set
            {
                if (!ReferenceEquals(_codeCurrent, value))
                {
                    _codeCurrent = value;
                    RaisePropertyChanged(() => CodeCurrent);
                }
            }
        }

        /// <summary>
        /// Mirrors _svc.IsBusy through svc_PropertyChanged; the private setter keeps the view from
        /// writing it.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            private set
            {
                if (value != _isBusy)
                {
                    _isBusy = value;
                    RaisePropertyChanged(() => IsBusy);
                }
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return _isReadOnly;
            }
            private set
            {
                if (value != _isReadOnly)
                {
                    _isReadOnly = value;
                    RaisePropertyChanged(() => IsReadOnly);
                }
            }
        }

        /// <summary>
        /// Exposes the operation code of this screen so the view can bind to it.
        /// </summary>
        public string OprtCode_CodeMgr
        {
            get
            {
                return OprtCode.SystemMgr.CodeMgr;
            }
        }

        /// <summary>
        /// The codes arrive later through svc_GetCodeComplete, so LstCode stays null until then,
        /// and a type picked before that builds no LstCode2.
        /// </summary>
        public void Loaded()
        {
            _svc.GetCodeAsync();
        }
        /// <summary>
        /// Resets the lists, the selection and edit mode, so a later Loaded starts from an empty
        /// screen; CodeTypeCurrent and the service subscriptions are kept.
        /// </summary>
        public void UnLoaded()
        {
            if (LstCode != null)
                LstCode = null;
            if (LstCode2 != null)
                LstCode2 = null;
            // The null check reads the lazy getter, which builds a list when the field is empty,
            // so the field is always set to null here; the next read rebuilds it from the cache.
            if (LstCodeType != null)
                LstCodeType = null;
            if (CodeCurrent != null)
                CodeCurrent = null;
            IsReadOnly = true;
        }

        #endregion
    }
}
