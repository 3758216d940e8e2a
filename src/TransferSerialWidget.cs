/*
 * Shows the bank-futures transfer records of one broker account in a grid with a refresh menu.
 * Columns come from the static config array, whose names build both the grid columns and a
 * DataTable of RowValue cells bound to the grid. A query for the current BankID runs in four
 * cases: when the widget becomes visible outside embedding mode, when the refresh item is clicked,
 * when RefreshCapitalDetail is called, and when the caller reports a bank change while the widget
 * is visible. Results are written into the table on the dispatcher, and Dispose removes the
 * handler from the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Flight.Base;
using Flight.TradeCenter;
using Flight.TradeCore;
using Hevo.CompositeControl;
using Hevo.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Flight.FutureTrader
{
    class TransferSerialWidget : FutureTrader.Controls.Widget, IDisposable
    {
        /// <summary>
        /// The order here fixes both the on-screen column order and the cell index written in
        /// UpdateTransferTable; names must match the keys used there, or the cell shows "--".
        /// </summary>
        private static readonly ColumnConfig[] _column_configs = new ColumnConfig[]
        {
            new ColumnConfig
            {
                Name = "流水号",
                Width = 70,
                ColumnType = ColumnType.String,
                Horizontal = HorizontalAlignment.Left,
            },
            new ColumnConfig
            {
                Name = "操作时间",
                Width = 130,
                ColumnType = ColumnType.String,
                Horizontal = HorizontalAlignment.Left,
            },
            new ColumnConfig
            {
                Name = "操作类别",
                Width = 85,
                ColumnType = ColumnType.String,
                Horizontal = HorizontalAlignment.Left,
            },
           
            new ColumnConfig
            {
                Name = "金额",
                Width = 70,
                ColumnType = ColumnType.Preceise,
                Horizontal = HorizontalAlignment.Left,
            },
            new ColumnConfig
            {
                Name = "处理状态",
                Width = 60,
                ColumnType = ColumnType.String,
                Horizontal = HorizontalAlignment.Left,
            },
            new ColumnConfig
            {
                Name = "处理结果",
                Width = 150,
                ColumnType = ColumnType.String,
                Horizontal = HorizontalAlignment.Left,
            },
            new ColumnConfig
            {
                Name = "币种",
                Width = 60,
                ColumnType = ColumnType.String,
                Horizontal = HorizontalAlignment.Left,
            },
            new ColumnConfig
                        {
                            Name = "银行代码",
                            Width = 60,
                            ColumnType = ColumnType.String,
                            Horizontal = HorizontalAlignment.Left,
                        },
                        new ColumnConfig
                        {
                            Name = "银行名称",
                            Width = 70,
                            ColumnType = ColumnType.String,
                            Horizontal = HorizontalAlignment.Left,
                        }
        };

        /// <summary>
        /// A plain field set from outside; a change takes effect only on the next query, and a
        /// blank value blocks querying.
        /// </summary>
        public string BankID = string.Empty;

        /// <summary>
        /// Stays null when the account had no caller at construction, which makes every query a
        /// no-op and leaves Dispose nothing to detach.
        /// </summary>
        TradeCaller _trader;
        DataGrid _data_grid = new DataGrid() { Name = "TransferSerialWidget", HorizontalAlignment = HorizontalAlignment.Stretch, VerticalAlignment = VerticalAlignment.Stretch };
        readonly DataTable _data_table = new DataTable();

        public TransferSerialWidget(BrokerAccount account)
        {
            this.BorderThickness = new System.Windows.Thickness(1);
            this.SetResourceReference(Control.BorderBrushProperty, BrushKeys.L1);

            this.InitDataGrid();
            this.InitContextMenu();
            this.Content = _data_grid;

            var caller = TradeCallerManager.Get(account);
            if (caller == null) return;

            caller.OnBankBrokerChanged += this.TradeAdapter_OnBankBrokerChanged;
            _trader = caller;
        }

        private void TradeAdapter_OnBankBrokerChanged(BrokerAccount account)
        {
            if (this.IsVisible)
            {
                this.RequestQryTransfer();
            }
        }

        public void InitDataGrid()
        {
            // The grid is passed by ref, so the handler and ItemsSource below are attached after
            // this call to land on whatever grid it leaves in the field.
            QueryStyle.GenerateDataGrid(String.Empty, _column_configs, ref _data_grid, false);
            _data_grid.LostFocus += (sender, e) =>
            {
                // Clears the selection when the grid loses focus, so no row stays highlighted.
                if (_data_grid.Items.Count > 0)
                {
                    if (_data_grid.SelectedIndex >= 0)
                    {
                        _data_grid.SelectedIndex = -1;
                    }
                }
            };

            foreach (var cfg in _column_configs)
            {
                // Each cell stores a RowValue holding display text and a brush key, not the raw
                // value.
                _data_table.Columns.Add(new DataColumn(cfg.Name, typeof(RowValue)));
            }

            this.IsVisibleChanged += this.OnModuleVisibleChanged;
            _data_grid.ItemsSource = _data_table.DefaultView;
        }


        private void OnModuleVisibleChanged(object obj, DependencyPropertyChangedEventArgs e)
        {
            // In embedding mode, visibility changes never trigger a query.
            if (FutureTrader.AppManager.GetInstance().IsEmbeding)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                this.RefreshCapitalDetail();
            }
        }

        private void RefreshItem_Click(object sender, RoutedEventArgs e)
        {
            this.RefreshCapitalDetail();
        }

        private void InitContextMenu()
        {
            var menu = new System.Windows.Controls.ContextMenu();
            var refresh_item = new MenuItem();
            refresh_item.Header = "刷新";
            refresh_item.Click += this.RefreshItem_Click;
            refresh_item.SetResourceReference(Control.BackgroundProperty, BrushKeys.F1);

            menu.Items.Add(refresh_item);

            _data_grid.ContextMenu = menu;
        }

        private void UpdateTransferTable(List<TransferSerial> data)
        {
            // A null or empty result returns without touching the table; RefreshCapitalDetail
            // clears the rows beforehand when they should be emptied.
            if (data == null || data.Count == 0)
                return;

            if (_data_table.Rows != null && _data_table.Rows.Count > 0)
            {
                _data_table.Rows.Clear();
            }

            foreach (var item in data)
            {
                var row = _data_table.Rows.Add();
                var column = 0;
                // Values are looked up by column name, so the order of this dictionary does not
                // matter; the currency is fixed text for every row.
                var field = new Dictionary<string, object>
                {
                    {"操作时间", item.TradeTime},
                    {"流水号", item.PlateSerialID},
                    {"操作类别", item.TransferType.GetEnumDescription()},
                    {"金额", item.TradeAmount},
                    {"处理状态", item.ErrorNo},                
                    { "处理结果", item.ErrorMsg ?? "" },
                    { "币种", "人民币" },
                    { "银行代码", item.BankID},
                    { "银行名称", item.BankName}
                };
                foreach (var cfg in _column_configs)
                {
                    var key = BrushKeys.C1;
                    if (field.TryGetValue(cfg.Name, out var obj))
                    {
                        // String and Number both render through SafeToString; a column of any
                        // other type is left unfilled.
                        if (cfg.ColumnType == ColumnType.String)
                            row[column] = new RowValue(obj.SafeToString(), key);
                        else if (cfg.ColumnType == ColumnType.Number)
                        {
                            row[column] = new RowValue(obj.SafeToString(), key);
                        }
                        else if (cfg.ColumnType == ColumnType.Preceise)
                        {
                            // The amount must be boxed as a double or the cast throws; e.g. 1234.5
                            // renders as "1234.50".
                            var val = (double) obj;
                            row[column] = new RowValue(val.ToString("F2"), key);
                        }
                    }
                    else
                    {
                        // A configured column with no matching key shows "--".
                        row[column] = new RowValue("--", BrushKeys.C1);
                    }

                    // Advances in step with the config array so each value lands in the column
                    // created for its name.
                    column++;
                }
            }
        }

        private async void RequestQryTransfer()
        {
            if (string.IsNullOrWhiteSpace(BankID) || _trader == null)
            {
                return;
            }

            var arg = new GetTransferSerialArg()
            {
                BankID = BankID,
            };
            var result = await _trader.GetTransferSerial(arg);
            // Errors and null data are dropped silently, leaving whatever the table already holds.
            if (result.IsError || result.Data == null)
            {
                return;
            }

            // The table backs the grid's ItemsSource, so rows are changed on the widget's
            // dispatcher thread.
            this.Dispatcher.Invoke(() =>
            {
                this.UpdateTransferTable(result.Data);
            });
        }

        public void RefreshCapitalDetail(string bankID = "")
        {
            // A non-blank argument replaces BankID; a blank one keeps the current bank.
            if (!string.IsNullOrWhiteSpace(bankID))
            {
                this.BankID = bankID;
            }

            //先清表格记录
            if (_data_table.Rows != null && _data_table.Rows.Count > 0)
            {
                // Rows are cleared before the query so records of a previous bank do not linger,
                // even when the query fails or returns nothing.
                _data_table.Rows.Clear();
            }

            this.RequestQryTransfer();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Unsubscribing stops the caller from holding this widget and calling it after
            // disposal.
            if (_trader != null)
            {
                _trader.OnBankBrokerChanged -= this.TradeAdapter_OnBankBrokerChanged;
            }
        }
    }
}
