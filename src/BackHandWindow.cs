/*
 * Shows a modal confirmation for reversing a futures position. The constructor fixes the window's
 * size and placement, then InitView builds the content: a custom header with a close button, a
 * question naming the contract and side, and a volume box seeded with the current count. Below
 * those it adds any automatic stop tips for the account and contract, then OK and Cancel buttons
 * with a don't-show-again box. Callers read the outcome from DialogResult and the chosen amount
 * from Volume after the dialog closes. Confirming with the box ticked stores "false" under the
 * BackHand confirmation key and raises a trade settings change before closing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Flight.Sdk;
using Privotec.CompositeControl;
using Privotec.UI;
using Privotec.UI.Controls;
using Jalsavan.Sdk;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 反手操作确认界面
    /// </summary>
    public class BackHandWindow : TradeWindow
    {
        #region Public Properties

        /// <summary>
        /// Parsed on every read from the spin box text, so it reflects whatever the user typed: "5"
        /// gives 5, while empty text, letters or a number beyond Int32 range leave TryParse's
        /// output at 0, so callers must treat 0 as no valid volume.
        /// </summary>
        public int Volume
        {
            get
            {
                int volume = 0;
                Int32.TryParse(inputVolume.Text, out volume);
                return volume;
            }
        }

        #endregion

        #region Private Members
        /// <summary>
        /// Created in InitView rather than at declaration because its initial text comes from the
        /// count passed to the constructor; Volume reads its text.
        /// </summary>
        private FlightNumberTextBoxSpin inputVolume;
        private FlightSystemButton closeButton = new FlightSystemButton()
        {
            ButtonType = FlightSystemButtonType.Close
        };

        private TextBlock CommitTextBlock = new TextBlock()
        {
            Margin = new Thickness(30, 12, 10, 0),
            TextWrapping = TextWrapping.WrapWithOverflow
        };

        private readonly BrokerAccount _account;
        private CheckBox _cbNoMoreShow = new CheckBox()
        {
            VerticalAlignment = VerticalAlignment.Bottom,
            HorizontalAlignment = HorizontalAlignment.Left,
            Content = " 不再提示",
        };

        #endregion

        #region Constructor
        /// <summary>
        /// 构造函数
        /// </summary>
        public BackHandWindow(BrokerAccount account, string disPlayCode, int count, PosSide posSide) :
            base(false)
        {
            // Must be set before InitView runs, because InitView passes it to the stop tip lookup.
            this._account = account;
            // The built-in caption bar is hidden because InitView draws its own header with a
            // title and a close button.
            this.HideCaptionBar();
            this.Width = 310;
            this.MinHeight = 150;
            // Width is fixed at 310 while height follows the content, with 150 as the floor, so
            // extra stop tip rows grow the window downward.
            this.SizeToContent = SizeToContent.Height;

            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.SetResourceReference(Control.FontSizeProperty, FontKeys.Small);

            InitView(disPlayCode, count, posSide);
            this.EnableDragging();
        }
        #endregion

        #region Private Methods
        private void InitView(string code, int count, PosSide posSide)
        {
            StackPanel _top_layout = new StackPanel { Orientation = Orientation.Vertical };
            _top_layout.SetBackgroundKey(BrushKeys.F1);

            // LastChildFill is off so the close button, the last child docked right, keeps its own
            // size at the right edge instead of stretching across the header.
            DockPanel panelHead = new DockPanel()
            {
                Height = 30,
                LastChildFill = false
            };

            panelHead.SetBackgroundKey(BrushKeys.F3);

            Label label = new Label()
            {
                Content = "反手-操作确认",
                FontWeight = FontWeights.ExtraBold,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0)
            };

            panelHead.AddChildFLight(label, Dock.Left);
            panelHead.AddChildFLight(closeButton, Dock.Right);
            closeButton.Click += CloseButton_Click;
            _top_layout.Children.Add(panelHead);

            // Any side other than Long is worded as the short side.
            string PosSide = posSide == Base.PosSide.Long ? "多头" : "空头";
            CommitTextBlock.Text = "确定对" + code + "的" + PosSide + "持仓,进行反手?";
            CommitTextBlock.SetForegroundKey(BrushKeys.DataUnchanged);
            _top_layout.Children.Add(CommitTextBlock);

            StackPanel volume_layout = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(30, 10, 0, 0) };

            Label _inputvol_label = new Label()
            {
                Content = "反手手数",
                Padding = new Thickness(0, 0, 0, 5),
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            volume_layout.Children.Add(_inputvol_label);

            inputVolume = new FlightNumberTextBoxSpin()
            {
                IsShowPopup = false,
                Text = count.ToString(),
                Width = 72, Height = 22,
                VerticalAlignment = VerticalAlignment.Top,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(10, 0, 0, 0)
            };
            volume_layout.Children.Add(inputVolume);

            _top_layout.Children.Add(volume_layout);

            #region 绘制提示框

            var Future_Code = new Code_F(code);
            // Tips are fetched for this account and contract; when none come back, no tip row is
            // added at all.
            var list = StopLossOpenOperate.GetAutoStopTip(_account, Future_Code);
            if (list.Any())
            {
                var _messlayout = new DockPanel() { LastChildFill = false, Margin = new Thickness(30, 10, 0, 0) };

                for (int i = 0; i < list.Count; i++)
                {
                    var text = list[i];
                    var _textblock = new TextBlock() { Text = text }.SetForegroundKey(BrushKeys.DataUnchanged);
                    _messlayout.AddChild(_textblock, Dock.Left);

                    // Only the second tip gets a 10 unit left gap to keep it off the first; a
                    // third or later tip sits flush against its neighbour.
                    if(i==1)
                    {
                        _textblock.Margin = new Thickness(10, 0, 0, 0);
                    }
                }

                _top_layout.Children.Add(_messlayout);
            }

            #endregion

            DockPanel messageBoxLayout = new DockPanel()
            {
                 Margin =new Thickness(30, 12, 0, 10)
            };

            Button buttonOK = new Button() { Content = "确定", Width = 70, Height = 24 , Margin = new Thickness(0, 0, 10, 0) };

            buttonOK.Click += BtnOK_Click;

            Button buttonCancle = new Button() { Content = "取消", Width = 70, Height = 24, Margin = new Thickness(0, 0, 10, 0) };
            buttonCancle.Click += BtnCancle_Click;

            // Cancel is docked right first, so it takes the far right edge and OK, docked next,
            // sits to its left; the checkbox is then docked from the left.
            messageBoxLayout.AddChildFLight(buttonCancle, Dock.Right);
            messageBoxLayout.AddChildFLight(buttonOK, Dock.Right);

            messageBoxLayout.AddChildFLight(this._cbNoMoreShow, Dock.Left);

            _top_layout.Children.Add(messageBoxLayout);
            this.Content = _top_layout;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // The setting is saved and announced before DialogResult is set, so listeners learn of
            // it even though the window closes right after.
            if (_cbNoMoreShow.IsChecked.Value)
            {
                SettingManager.Instance.SetValue(ConfigureKeys.BackHandConfirm, "false");
                NotifyCommands.Instance.InvokeTradeSettingsChanged(ConfigureKeys.BackHandConfirm);
            }

            // Setting DialogResult on a window shown with ShowDialog closes it and hands this
            // value back to the caller.
            DialogResult = true;
        }

        void BtnCancle_Click(object sender, RoutedEventArgs e)
        {
            // Cancel and the header close button both give false, so callers cannot tell them
            // apart.
            DialogResult = false;
        }

        #endregion
    }
}
