// Stand-in for the absent host platform: the host program. It does the host's part of running the
// plug-in and no more: it creates the application and a main window, starts the module's
// AppManager, lists the module classes (ViewableModule) of the Flight.FutureTrader assembly, shows
// the element of the one picked, and sends Msg_StartTradeMain to begin the login. It runs on Windows.
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Flight.API;
using Hevo.Sdk.ModuleModel;

namespace Flight.Host
{
    public static class HostProgram
    {
        [STAThread]
        public static void Main()
        {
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
                    host.Content = instance.CreateUIElement();
                    status.Text = instance.WidgetKey;
                }
                catch (Exception ex) when (ex is TargetInvocationException || ex is InvalidOperationException)
                {
                    host.Content = null;
                    status.Text = (ex.InnerException ?? ex).Message;
                }
            };

            var start = new Button { Content = "开始交易 (Msg_StartTradeMain)", Margin = new Thickness(6) };
            // The start message carries the program's arguments (key=value), '|'-separated.
            string startArgs = string.Join("|", Environment.GetCommandLineArgs().Skip(1));
            start.Click += (s, e) => ApiController.Instance.Receive(MsgType.Msg_StartTradeMain, startArgs);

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
