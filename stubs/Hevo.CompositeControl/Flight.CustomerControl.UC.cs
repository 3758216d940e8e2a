// Stand-in for the absent host platform: the login states of the host's multi-account login
// control (Flight.CustomerControl.UC). The values are the ones the module's login status icon
// shows (its ConnectStatus: 0 failed, 1 connecting, 2 logged in).
namespace Flight.CustomerControl.UC
{
    public static class MuiltTradeLoginState
    {
        public const int NotLogin = 0;
        public const int Logging = 1;
        public const int Success = 2;
    }
}
