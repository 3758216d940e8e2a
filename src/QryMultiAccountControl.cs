/*
 * Base control for sub-pages of a multi-account query that scope their data to a trade group or a
 * single broker account. It keeps the selected group, account and grouping mode. It shows the
 * account column of the grid handed to SetDataGrid only in group detail mode. GetAccounts turns
 * the current selection into the list of accounts to query. SetVariety and Request are empty
 * virtual hooks for derived pages.
 */
using Flight.Base;
using Flight.TradeCenter;
using Privotec.UI;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 组合查询子页面基类
    /// </summary>
    class QryMultiAccountControl : UserControl
    {
        /// <summary>
        /// 子页面类型
        /// </summary>
        public MultiDataGroupType DataGroupType { get; set; }
        /// <summary>
        /// 分组控件
        /// </summary>
        protected TableGroupControl GroupControl { get; set; }
        protected Flight.Base.TradeGroup SelectedGroup = null;
        protected Flight.Base.BrokerAccount SelectedAccount = null;
        private DataGrid dataGrid = null;
        private ColumnConfig[] columnConfigs = null;
        /// <summary>
        /// 构造子页面
        /// </summary>
        /// <param name="group">交易组，传空表示独立账户</param>
        /// <param name="account">交易账户，传空表示交易组组合查询</param>
        public QryMultiAccountControl(TradeGroup group = null, BrokerAccount account = null, MultiDataGroupType groupType = MultiDataGroupType.Detail, TableGroupControl groupControl = null)
        {
            SelectedGroup = group;
            SelectedAccount = account;
            DataGroupType = groupType;
            GroupControl = groupControl;
        }
        /// <summary>
        /// 设置grid
        /// </summary>
        /// <param name="grid">datagrid</param>
        public void SetDataGrid(DataGrid grid = null, ColumnConfig[] configs=null)
        {
            dataGrid = grid;
            columnConfigs = configs;
            // Without a group, the column is left as the grid already has it.
            if (null != SelectedGroup)
            {
                QueryStyle.SetColumnVisiable(dataGrid, columnConfigs, "账户", DataGroupType == MultiDataGroupType.Detail);
            }
        }
        public void ChangeAccount(TradeGroup group, Flight.Base.BrokerAccount account)
        {
            SelectedGroup = group;
            SelectedAccount = account;
            // The column is shown only when a group is set and the mode is Detail. The call uses
            // whatever grid and configs SetDataGrid last stored.
            QueryStyle.SetColumnVisiable(dataGrid, columnConfigs, "账户", (null != group) && (DataGroupType == MultiDataGroupType.Detail));
        }
        public void SetGroupType(MultiDataGroupType groupType, Flight.Base.BrokerAccount account)
        {
            // Grouping modes only apply to a group; for a single account the call changes nothing.
            if (null == SelectedGroup)
            {
                return;
            }
            DataGroupType = groupType;
            // The account is kept only in Specified mode; Collection and Detail cover the whole
            // group.
            SelectedAccount = (groupType == MultiDataGroupType.Specified) ? account : null;
            QueryStyle.SetColumnVisiable(dataGrid, columnConfigs, "账户", groupType == MultiDataGroupType.Detail);
        }
        public virtual void SetVariety(string varietyCode)
        {
        }
        /// <summary>
        /// 获取账户列表
        /// </summary>
        /// <returns>账户列表</returns>
        public List<BrokerAccount> GetAccounts()
        {
            // A group takes precedence over SelectedAccount. With neither set, an empty list is
            // returned rather than null.
            if (null != SelectedGroup)
            {
                return TradeAccountManager.ToBrokerAccounts(TradeAccountManager.GetAccounts(SelectedGroup.GroupID, true, false));
            }
            else if (null != SelectedAccount)
            {
                return new List<Flight.Base.BrokerAccount>() { SelectedAccount };
            }
            return new List<Flight.Base.BrokerAccount>();
        }
        public virtual void Request(string source)
        {

        }
    }
}
