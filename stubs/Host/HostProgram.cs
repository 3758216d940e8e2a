// Stand-in for the absent host platform: the host program. It does the host's part of running the
// plug-in and no more: it sets the product type its argument ProductType names, puts in the host's
// data (HostData), creates the application and a main window, starts the module's AppManager,
// lists the module classes (ViewableModule) of the Flight.FutureTrader assembly, shows the element
// of the one picked, sends Msg_StartTradeMain to begin the login, and embeds the trade panel in its
// content area when the module asks (_AOmsSetClientState). It runs on Windows.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Flight.API;
using Flight.Base;
using Hevo.Sdk.ModuleModel;

namespace Flight.Host
{
    public static class HostProgram
    {
        [STAThread]
        public static void Main()
        {
            // The program's arguments (key=value) go to the module, but for the product type.
            var args = Environment.GetCommandLineArgs().Skip(1).ToList();
            string product = args.Find(a => a.StartsWith("ProductType="));
            if (product != null)
            {
                ApiController.Instance.productType = Enum.Parse<ProductType>(product.Substring("ProductType=".Length));
                args.Remove(product);
            }

            var data = HostData.Load(Path.Combine(AppContext.BaseDirectory, "hostdata.json"));
            data.PutIn();
            data.PutQuotes();
            QuerySupport.InitCompany();

            var app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            var module = Assembly.Load("Flight.FutureTrader");

            // The module's lifetime manager: it subscribes to the host messages.
            Flight.FutureTrader.AppManager.GetInstance();

            var modules = module.GetTypes()
                .Where(t => typeof(ViewableModule).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .OrderBy(t => t.FullName)
                .ToList();

            var list = new ListBox { Width = 260, ItemsSource = modules, DisplayMemberPath = nameof(Type.FullName) };
            var host = new ContentControl();
            var status = new TextBlock { Margin = new Thickness(6) };
            list.SelectionChanged += (s, e) =>
            {
                if (!(list.SelectedItem is Type type)) return;
                try
                {
                    var instance = (ViewableModule)Activator.CreateInstance(type);
                    var element = instance.CreateUIElement();
                    // A module whose element is a window (the company editor) is shown as one.
                    if (element is Window moduleWindow) moduleWindow.Show();
                    else host.Content = element;
                    status.Text = instance.WidgetKey;
                }
                catch (Exception ex) when (ex is TargetInvocationException || ex is InvalidOperationException)
                {
                    host.Content = null;
                    status.Text = (ex.InnerException ?? ex).Message;
                }
            };

            var start = new Button { Content = "开始交易 (Msg_StartTradeMain)", Margin = new Thickness(6) };
            // The start message carries the program's arguments, '|'-separated. The company list is
            // read again first, as the company editor may have replaced it. Ending the last session
            // drops the quote manager's quotes, so they are put in again once the start is handled.
            string startArgs = string.Join("|", args);
            start.Click += async (s, e) =>
            {
                await QuerySupport.InitCompany();
                ApiController.Instance.Receive(MsgType.Msg_StartTradeMain, startArgs);
                _ = app.Dispatcher.InvokeAsync(data.PutQuotes);
            };

            // Embedding (message "handle|event|state", state 5 in, 0 out): the trade panel is shown in
            // the content area or let go, and the module is told the new state.
            ApiController.Instance.MessageSent += (type, msg) =>
            {
                if (type != MsgType._AOmsSetClientState) return;
                app.Dispatcher.InvokeAsync(() =>
                {
                    bool embed = msg.Split('|').Last() == "5";
                    var panel = new Flight.FutureTrader.TradeMainWidgetModule().CreateUIElement();
                    if (embed) host.Content = panel;
                    else if (host.Content == panel) host.Content = null;
                    ApiController.Instance.Receive(MsgType.STATE_CHANGE, embed.ToString());
                });
            };

            var left = new DockPanel();
            DockPanel.SetDock(start, Dock.Top);
            left.Children.Add(start);
            left.Children.Add(list);
            var root = new DockPanel();
            DockPanel.SetDock(left, Dock.Left);
            DockPanel.SetDock(status, Dock.Bottom);
            root.Children.Add(left);
            root.Children.Add(status);
            root.Children.Add(host);

            var window = new Window { Title = "Flight host stand-in", Width = 1200, Height = 800, Content = root };
            app.Run(window);
        }
    }
}
