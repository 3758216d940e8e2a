using Flight.Base;
using Flight.FutureTrader.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Flight.FutureTrader
{
    /// <summary>
    /// The trade gateways of one counter, each with the connect time ApiTestSpeed measures for
    /// it. Clicking a gateway raises Close with it; the gateway already in use starts selected.
    /// </summary>
    public class ApiListWidget : UserControl
    {
        /// <summary>
        /// Raised with the gateway the user clicked.
        /// </summary>
        public event Action<ApiInfo> Close;

        private readonly ListBox _listBox = new ListBox
        {
            BorderThickness = new Thickness(0),
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
        };

        /// <summary>
        /// The connect-time text of each gateway row, by ApiID.
        /// </summary>
        private readonly Dictionary<int, TextBlock> _speedTexts = new Dictionary<int, TextBlock>();

        private ApiTestSpeed _apiTestSpeed;

        public ApiListWidget()
        {
            this.SetBackgroundKey(BrushKeys.F1);
            _listBox.SetBackgroundKey(BrushKeys.F1);
            Content = _listBox;
        }

        /// <summary>
        /// Lists the counter's gateways, selects the one with apiInfo's ApiID and starts measuring
        /// every gateway's connect time in the background. A list loaded before is replaced and its
        /// measuring stopped.
        /// </summary>
        public void LoadApiInfo(Counter counter, ApiInfo apiInfo)
        {
            Stop();
            _listBox.Items.Clear();
            _speedTexts.Clear();

            foreach (var api in counter.ApiInfos)
            {
                var name = new TextBlock { Text = api.ApiName, VerticalAlignment = VerticalAlignment.Center };
                name.SetForegroundKey(BrushKeys.DataUnchanged);
                var speed = new TextBlock { Text = "测速中...", VerticalAlignment = VerticalAlignment.Center };
                speed.SetForegroundKey(BrushKeys.C2);
                _speedTexts[api.ApiID] = speed;

                var row = new DockPanel { LastChildFill = false };
                row.AddChildFLight(name, Dock.Left);
                row.AddChildFLight(speed, Dock.Right);

                var item = new ListBoxItem
                {
                    Content = row,
                    Tag = api,
                    Height = 32,
                    Padding = new Thickness(12, 0, 12, 0),
                    IsSelected = apiInfo != null && api.ApiID == apiInfo.ApiID,
                };
                item.PreviewMouseLeftButtonUp += Item_PreviewMouseLeftButtonUp;
                _listBox.Items.Add(item);
            }

            var apiTestSpeed = new ApiTestSpeed(counter);
            apiTestSpeed.ConnectResult += ApiTestSpeed_ConnectResult;
            _apiTestSpeed = apiTestSpeed;
            // Start connects to one gateway after another and blocks while it waits, so it runs
            // off the UI thread.
            Task.Run(() => apiTestSpeed.Start());
        }

        /// <summary>
        /// Stops measuring; results still arriving are no longer shown.
        /// </summary>
        public void Stop()
        {
            if (_apiTestSpeed == null)
                return;

            _apiTestSpeed.ConnectResult -= ApiTestSpeed_ConnectResult;
            _apiTestSpeed.Stop();
            _apiTestSpeed = null;
        }

        private void Item_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var api = (sender as ListBoxItem)?.Tag as ApiInfo;
            if (api != null)
            {
                Close?.Invoke(api);
            }
        }

        /// <summary>
        /// Raised on the measuring thread; the row is updated on the UI thread.
        /// </summary>
        private void ApiTestSpeed_ConnectResult(int apiID, int milliseconds, bool isLast)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                TextBlock speed;
                if (_speedTexts.TryGetValue(apiID, out speed))
                {
                    speed.Text = SpeedText(milliseconds);
                }
            }));
        }

        /// <summary>
        /// ApiTestSpeed reports -1 for a gateway that did not connect within its wait, e.g. -1
        /// shows "超时" and 35 shows "35ms".
        /// </summary>
        private static string SpeedText(int milliseconds)
        {
            return milliseconds < 0 ? "超时" : milliseconds + "ms";
        }
    }
}
