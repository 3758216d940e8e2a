/*
 * A borderless, draggable dialog that puts an ApiListWidget under a custom title bar so the user
 * can choose a trading gateway. The caller fills the list through LoadApiInfo, shows the window as
 * a dialog and subscribes to Complete. When the widget raises Close with an ApiInfo, the window
 * sets DialogResult to true and passes that value on. The close icon and Esc both end the dialog
 * with false, and the widget is stopped whenever the window closes.
 */
using Flight.Base;
using Flight.FutureTrader.Controls;
using Hevo.CompositeControl;
using Hevo.UI;
using Hevo.UI.Controls;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 连接方式选择窗口
    /// </summary>
    public class NetWorkSelectWindow : TradeWindow
    {
        private DockPanel _dockPaneltTitle;

        private Label _lblSelect;

        private HevoIcon _iconClose;

        private ApiListWidget _apiListWidget;

        private Grid _gridMain;

        /// <summary>
        /// 选择完成事件
        /// </summary>
        public event Action<ApiInfo> Complete;

        public NetWorkSelectWindow() : base(false)
        {
            this.HideCaptionBar();
            this.EnableDragging();
            InitControl();
            // Stopping the widget in Closing covers every exit path, since setting DialogResult
            // closes the window.
            Closing += NetWorkSelectWindow_Closing;
            EscCloseWindowEvent += EscCloseWindow_Event;
        }

        private void NetWorkSelectWindow_Closing(object sender, CancelEventArgs e)
        {
            if (_apiListWidget != null)
            {
                this._apiListWidget.Stop();
            }
        }

        private void EscCloseWindow_Event(object sender, EventArgs e)
        {
            this.DialogResult = false;
        }

        private void ApiListWidget_Close(ApiInfo obj)
        {
            // Setting DialogResult first closes the dialog, and Closing stops the widget, before
            // listeners get the chosen ApiInfo. WPF throws if the window was not opened with
            // ShowDialog.
            this.DialogResult = true;
            Complete?.Invoke(obj);
        }

        // 鼠标按下
        private void IconClose_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// 选择界面初始化
        /// </summary>
        private void InitControl()
        {
            // The grid rows are fixed at 30 px for the title bar and 274 px for the list. The
            // title DockPanel uses the same 408 px width as the window.
            this.Height = 324;
            this.Width = 408;
            this.SetBackgroundKey(BrushKeys.F5);
            _gridMain = new Grid();
            this.Content = _gridMain;
            _gridMain.AddRows(
                new GridLength(30, GridUnitType.Pixel),
                new GridLength(274, GridUnitType.Pixel)
            );


            Border border = new Border() { BorderThickness = new Thickness(1) };

            _lblSelect = new Label()
            {
                Content = "交易网关配置",
                Padding = new Thickness(12, 0, 0, 0),
                VerticalContentAlignment = VerticalAlignment.Center,
            };

            // The window title reuses the label text, so the title matches the visible caption.
            this.Title = _lblSelect.Content.ToString();
            _lblSelect.SetFontSizeKey(FontKeys.Normal);
            _dockPaneltTitle = new DockPanel() { Width = 408, Height = 30 };
            _dockPaneltTitle.SetBackgroundKey(BrushKeys.F3);

            _iconClose = new HevoIcon("DrawingGroup.TradeLoginClose", BrushKeys.C2, BrushKeys.C4)
            {
                Margin = new Thickness(0, 0, 10, 0),
                SizePattern = IconSizePattern.Content,
                VerticalContentAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            // The close icon reacts to MouseDown rather than a click, so pressing any mouse button
            // on it cancels the dialog.
            _iconClose.MouseDown += IconClose_MouseDown;

            _dockPaneltTitle.AddChild(_lblSelect, Dock.Left);
            _dockPaneltTitle.AddChild(_iconClose, Dock.Right);
            border.Child = _dockPaneltTitle;
            _gridMain.AddChildFLight(border, 0, 0);
            this._apiListWidget = new ApiListWidget()
            {
                Height = 294,
                Width = 408
            };

            _apiListWidget.Close += ApiListWidget_Close;
            _gridMain.AddChildFLight(_apiListWidget, 0, 1);
        }

        /// <summary>
        /// 加载接口信息
        /// </summary>
        /// <param name="counter">部位</param>
        /// <param name="apiInfo">已经选择的接口信息</param>
        public void LoadApiInfo(Counter counter, ApiInfo apiInfo)
        {
            // Passes the counter and the ApiInfo chosen earlier straight to the widget, which does
            // the loading.
            this._apiListWidget.LoadApiInfo(counter, apiInfo);
        }
    }
}
