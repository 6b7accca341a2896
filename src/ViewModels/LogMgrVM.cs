/*
 * Drives the operation-log screen by running a two-step query: the service first returns a
 * matching row count, which becomes a pager, and then one page of log rows, which replaces LstLog
 * sorted newest first. All service work is asynchronous, and results come back through the event
 * handlers attached in the constructor, so the commands only start requests. Deletes are queued on
 * the service and then submitted together. The save-completed handler removes the deleted rows
 * from the list and writes a further operation log entry. The instance is shared, and batch delete
 * reads checkbox state from the static _logDataGrid, which each new view overwrites; export writes
 * the loaded page as tab-separated text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.ServiceModel.DomainServices.Client;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.ObjectModel;
using Microsoft.Practices.Prism.Commands;
using CommonSL;
using SystemLib;
using System.IO;
using System.Text;
using RIASvc.Web.EntityModel;
using SystemLib.IServices;

namespace SystemApp.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LogMgrVM : BaseViewModel
    {
        #region 字段
        /// <summary>
        /// Asynchronous log service; every request made here reports back through one of its events
        /// rather than a return value.
        /// </summary>
        private SystemLib.IServices.ILogSvc _svc = null;
        /// <summary>
        /// Set by each LogMgr view in its constructor; because this view model is shared, it holds
        /// the grid of whichever view was created last.
        /// </summary>
        public static DataGrid _logDataGrid;
        /// <summary>
        /// Filter and paging state sent with every count and page request; the page handler changes
        /// CurrentPage on this object in place.
        /// </summary>
        private LogQueryEntity _queryParams = null;
        /// <summary>
        /// Row that single delete acts on; when it is null, MethodDelete does nothing.
        /// </summary>
        private T_LOGGER currentEntity = null;
        private ObservableCollection<T_LOGGER> _lstLog = null;
        private DelegateCommand _commandQuery = null;
        private DelegateCommand<Object> _cmdPageIndexChanged = null;
        private DelegateCommand _commandDelete = null;
        private DelegateCommand _commandExport = null;
        private DelegateCommand _commandDeleteSelect = null;
        /// <summary>
        /// Pager built over a dummy list of integers whose length equals the total row count, so
        /// its page count matches the query.
        /// </summary>
        private PagedCollectionView _pagerContext = null;
        private bool _isBusy;
        #endregion
        #region 构造函数
        [ImportingConstructor]
        public LogMgrVM(SystemLib.IServices.ILogSvc svc)
        {
            _svc = svc;
            _svc.GetLogByComplete += svc_GetLogByComplete;
            _svc.GetLogCountByComplete += new EventHandler<IntResultsArgs>(svc_GetLogCountByComplete);
            _svc.SaveChangesComplete += svc_SaveChangesComplete;
            _svc.PropertyChanged += svc_PropertyChanged;
            // Default window is the last three days at 20 rows a page; Loaded replaces this object
            // with the same window but CurrentPage 1.
            QueryParams = new LogQueryEntity()
            {
                TimeStart = System.DateTime.Now.AddDays(-3),
                TimeEnd = System.DateTime.Now,
                PageSize = 20,
                CurrentPage = 0
            };
        }

        /// <summary>
        /// Handles the count reply started by MethodQuery. For a count of 45 and PageSize 20, the
        /// list holds 1 to 45 and the pager shows 3 pages; then the first page is requested. A
        /// count of 0 gives an empty pager but still requests page 1.
        /// </summary>
        void svc_GetLogCountByComplete(object sender, IntResultsArgs e)
        {
            // On error nothing changes, so the previous pager and rows stay on screen.
            if (!e.HasError)
            {
                List<int> lst = new List<int>();
                for (var i = 1; i <= e.Result; i++)
                {
                    lst.Add(i);
                }
                PagerContext = new PagedCollectionView(lst)
                {
                    PageSize = QueryParams.PageSize
                };
                RaisePropertyChanged(() => this.PagerContext);
                // Index 0 becomes CurrentPage 1, so each new query restarts at the first page.
                MethodPageIndexChanged(0);
            }
        }
        void svc_GetLogByComplete(object sender, EntityResultsArgs<T_LOGGER> e)
        {
            if (!e.HasError)
            {
                // The collection is replaced rather than updated, so the grid rebinds; the
                // descending sort applies only within the returned page.
                LstLog = new ObservableCollection<T_LOGGER>(e.Results.OrderByDescending(t => t.OPERATION_TIME));
            }
        }
        /// <summary>
        /// Runs after both single and batch delete submits and branches on how many entities were
        /// removed: one writes that row's text to the operation log, more than one writes only the
        /// count, and zero writes nothing.
        /// </summary>
        void svc_SaveChangesComplete(object sender, SubmitOperationEventArgs e)
        {
            if (e.HasError)
            {
                // On failure this message is the only feedback; the list is left untouched.
                MessageBox.Show(e.Error.Message, "保存出错", MessageBoxButton.OK);
                return;
            }
            else
            {
                int count = e.SubmitOp.ChangeSet.RemovedEntities.Count;
                if (count == 1)
                {
                    T_LOGGER ent = e.SubmitOp.ChangeSet.RemovedEntities[0] as T_LOGGER;
                    // Rows deleted from an earlier page may no longer be in the list, and the list
                    // is gone once the screen is left, so removal is only attempted when present.
                    if (ent != null && LstLog != null && LstLog.Contains(ent))
                    {
                        LstLog.Remove(ent);
                    }
                    if (ent != null)
                        _svc.AddOprtLog("删除操作日志", "删除的操作日志内容为：" + ent.ToString());
                }
                else if (count > 1)
                {
                    // Iterating as Entity lets the as cast skip removed entities of other types
                    // instead of throwing.
                    foreach (Entity entity in e.SubmitOp.ChangeSet.RemovedEntities)
                    {
                        T_LOGGER ent = entity as T_LOGGER;
                        if (ent != null && LstLog != null && LstLog.Contains(ent))
                        {
                            LstLog.Remove(ent);
                        }
                    }
                    // The count covers every removed entity in the change set, including any that
                    // were not found in the list.
                    _svc.AddOprtLog("批量删除操作日志", "批量删除的操作日志条数为：" + count.ToString());
                }
            }
        }
        /// <summary>
        /// Mirrors the service's busy flag into IsBusy for binding; other property names are
        /// ignored.
        /// </summary>
        void svc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsBusy":
                    IsBusy = _svc.IsBusy;
                    break;
            }
        }
        
        #endregion

        #region 命令
        /// <summary>
        /// Each command is created on first read and then reused, so bindings always get the same
        /// instance.
        /// </summary>
        public DelegateCommand CommandQuery
        {
            get
            {
                if (_commandQuery == null)
                {
                    _commandQuery = new DelegateCommand(MethodQuery);
                }
                return _commandQuery;
            }
        }
        /// <summary>
        /// The parameter is the zero-based page index, converted with Convert.ToInt32.
        /// </summary>
        public DelegateCommand<Object> CmdPageIndexChanged
        {
            get
            {
                if (_cmdPageIndexChanged == null)
                {
                    _cmdPageIndexChanged = new DelegateCommand<Object>(MethodPageIndexChanged);
                }
                return _cmdPageIndexChanged;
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
        public DelegateCommand CommandExport
        {
            get
            {
                if (_commandExport == null)
                {
                    _commandExport = new DelegateCommand(MethodExport);
                }
                return _commandExport;
            }
        }
        public DelegateCommand CommandDeleteSelect
        {
            get
            {
                if (_commandDeleteSelect == null)
                {
                    _commandDeleteSelect = new DelegateCommand(MethodDeleteSelect);
                }
                return _commandDeleteSelect;
            }
        }
        #endregion

        #region 属性
        public LogQueryEntity QueryParams
        {
            get { return _queryParams; }
            // The reference check means that edits made inside the current object, such as
            // CurrentPage, raise no change notification.
            private set
            {
                if (!ReferenceEquals(_queryParams, value))
                {
                    _queryParams = value;
                    RaisePropertyChanged(() => QueryParams);
                }
            }
        }
        public T_LOGGER CurrentEntity
        {
            get
            {
                return this.currentEntity;
            }
            set
            {
                if (!ReferenceEquals(this.currentEntity, value))
                {
                    this.currentEntity = value;
                    this.RaisePropertyChanged(() => CurrentEntity);
                }
            }
        }
        public ObservableCollection<T_LOGGER> LstLog
        {
            get
            {
                return this._lstLog;
            }
            set
            {
                if (!ReferenceEquals(this._lstLog, value))
                {
                    this._lstLog = value;
                    this.RaisePropertyChanged(() => LstLog);
                }
            }
        }
        public PagedCollectionView PagerContext
        {
            get { return this._pagerContext; }
            set
            {
                if (value != _pagerContext)
                {
                    _pagerContext = value;
                    RaisePropertyChanged(() => PagerContext);
                }
            }
        }
        public bool IsBusy
        {
            get
            {
                return this._isBusy;
            }
            private set
            {
                if (value != _isBusy)
                {
                    _isBusy = value;
                    this.RaisePropertyChanged(() => IsBusy);
                }
            }
        }
        #endregion
        #region 权限验证
        /// <summary>
        /// Expose operation codes from OprtCode.SystemMgr as bindable strings.
        /// </summary>
        public string OprtCode_LogQuery
        {
            get { return OprtCode.SystemMgr.LogQuery; }
        }
        public string OprtCode_LogMgr
        {
            get { return OprtCode.SystemMgr.LogMgr; }
        }
        public string LogExport
        {
            get { return OprtCode.SystemMgr.LogExport; }
        }
        #endregion
        #region 方法

        /// <summary>
        /// 查询
        /// </summary>
        private void MethodQuery()
        {
            // Only the count is requested here; the page itself is fetched from
            // svc_GetLogCountByComplete.
            _svc.GetLogCountByAsync(QueryParams);
        }
        /// <summary>
        /// 分页控件页数改变时发生
        /// </summary>
        /// <param name="obj"></param>
        private void MethodPageIndexChanged(Object obj)
        {
            // Pager index 2 becomes CurrentPage 3, because the service is given one-based page
            // numbers.
            int pageIndex = Convert.ToInt32(obj);
            QueryParams.CurrentPage = pageIndex + 1;
            _svc.GetLogByAsync(QueryParams);
        }
        /// <summary>
        /// 删除
        /// </summary>
        private void MethodDelete()
        {
            if (CurrentEntity == null)
                return;
            if (MessageBox.Show("确定要删除该项？", "删除确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // The row is only marked here; SaveChangesAsync submits it, and the list is
                // updated later in svc_SaveChangesComplete.
                _svc.DeleteLog(CurrentEntity);
                _svc.SaveChangesAsync();
            }
        }
        /// <summary>
        /// 导出
        /// </summary>
        private void MethodExport()
        {
            var fileSaveDialog = new SaveFileDialog();
            fileSaveDialog.DefaultExt = "csv";
            fileSaveDialog.Filter = "Excel Files (*.csv)|*.csv|All files (*.*)|*.*";
            fileSaveDialog.FilterIndex = 1;

            bool? dialogResult = fileSaveDialog.ShowDialog();
            // A null or false result means the dialog was cancelled, so nothing is written.
            if (dialogResult != true)
            {
                return;
            }
            try
            {
                this.IsBusy = true;

                using (Stream fs = fileSaveDialog.OpenFile())
                {
                    // Encoding.Unicode is UTF-16, and StreamWriter writes its byte order mark at
                    // the start of the file.
                    using (StreamWriter writer = new StreamWriter(fs, System.Text.Encoding.Unicode))
                    {
                        writer.Write(this.ExportData());
                        writer.Close();
                    }
                    fs.Close();
                }
            }
            catch (Exception)
            {
                MessageBox.Show("导出出错,请重试");
                this.IsBusy = false;
            }
            // Reached both after success and after a caught error, so either path ends with IsBusy
            // cleared.
            this.IsBusy = false;
        }
        /// <summary>
        /// Wraps a field in quotes: null or empty gives "", inner quotes are doubled, and CR and LF
        /// are removed, so say "hi" becomes "say ""hi""" on one line.
        /// </summary>
        private string FormatCsvField(string data)
        {
            if (string.IsNullOrEmpty(data)) data = "";
            return string.Format("\"{0}\"", data.Replace("\"", "\"\"").Replace("\n", "").Replace("\r", ""));
        }
        public string ExportData()
        {
            // Only the rows of the page currently loaded are exported, not the whole query result;
            // with no list, an empty file is written.
            ObservableCollection<T_LOGGER> objs = this.LstLog;
            if (objs == null)
                return "";
            List<string> headerList = new List<string>();
            headerList.Add(FormatCsvField("日志ID"));
            headerList.Add(FormatCsvField("用户名"));
            headerList.Add(FormatCsvField("操作类型"));
            headerList.Add(FormatCsvField("操作内容"));
            headerList.Add(FormatCsvField("操作时间"));
            headerList.Add(FormatCsvField("计算机名"));
            headerList.Add(FormatCsvField("计算机IP"));
            StringBuilder sb = new StringBuilder();
            // Fields are separated by tabs, so commas inside a field stay as they are.
            sb.Append(string.Join("\t", headerList.ToArray())).Append("\r\n");
            foreach (var obj in objs)
            {
                List<string> fields = new List<string>();
                // The tab is added before quoting, so it becomes part of the ID text rather than
                // acting as a separator.
                fields.Add(FormatCsvField("\t"+obj.LOG_ID));
                fields.Add(FormatCsvField("\t"+obj.USER_ID));
                fields.Add(FormatCsvField(obj.OPERATION_NAME));
                fields.Add(FormatCsvField(obj.OPERATION_CONTENT));
                // Year-month-day followed by 24-hour time with seconds.
                fields.Add(FormatCsvField(obj.OPERATION_TIME.ToString("yyyy-MM-dd HH:mm:ss")));
                fields.Add(FormatCsvField(obj.COMPUTER_NAME));
                fields.Add(FormatCsvField(obj.COMPUTER_IP));

                sb.Append(string.Join("\t", fields.ToArray())).Append("\r\n");
            }
            return sb.ToString();
        }
        /// <summary>
        /// 批量删除
        /// </summary>
        private void MethodDeleteSelect()
        {
            // Selection exists only in the grid's cell templates, so it is read from the cbChoice
            // CheckBox in column 0 of each row; rows whose cell content is not generated return
            // null and are skipped.
            if (MessageBox.Show("确定要删除所选？", "删除确认", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                foreach (T_LOGGER obj in _logDataGrid.ItemsSource)
                {
                    FrameworkElement cellContent = _logDataGrid.Columns[0].GetCellContent(obj);
                    if (cellContent == null)
                        continue;
                    var cb = cellContent.FindName("cbChoice") as CheckBox;
                    if (cb != null && Convert.ToBoolean(cb.IsChecked))
                    {
                        _svc.DeleteLog(obj);
                    }
                }
                // Submits once for all marked rows, even if none were checked; the completion
                // handler picks single or batch logging from the removed count.
                _svc.SaveChangesAsync();
            }
        }
        #endregion
        #region IModuleViewModel

        /// <summary>
        /// 当控件被装载到内存的时候触发
        /// </summary>
        public void Loaded()
        {
            // Unlike the query command, this loads rows directly without a count request, so the
            // pager is not rebuilt on load.
            QueryParams = new LogQueryEntity()
            {
                TimeStart = System.DateTime.Now.AddDays(-3),
                TimeEnd = System.DateTime.Now,
                PageSize = 20,
                CurrentPage = 1
            };
            _svc.GetLogByAsync(QueryParams);
        }
        /// <summary>
        /// 将控件从内存释放
        /// </summary>
        public void UnLoaded()
        {
            // Drops the rows when the view unloads, while the shared instance keeps its query
            // settings.
            if (LstLog != null)
                LstLog = null;
        }

        #endregion
    }
}
