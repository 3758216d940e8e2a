/*
 * Debug tab that prepares and launches account analysis against settlement files fetched from a
 * URL, and also offers three text tools for decrypting or encrypting strings. The confirm handler
 * validates the inputs, downloads a .tar.gz into users/AccountAnalyze under the application base
 * directory and unpacks it. It then builds an IAccountAnalyze whose MockArg points at the unpacked
 * folder and date range, and stores that handler and the account in fields. The analyze handler
 * needs a successful confirm first: it reads those fields, clears the stored analysis rows for the
 * account key and opens the analysis window with the prepared handler.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Flight.Base;
using Flight.Sdk.Business.AccountAnalyze;
using Flight.TradeCenter;
using Hevo.Util;
using Ths.Sdk;

namespace Flight.FutureTrader.AccountAnalyze
{
    /// <summary>
    /// AccountAnalyzeBackControl.xaml 的交互逻辑
    /// </summary>
    public partial class AccountAnalyzeBackControl : TabControl, IDisposable
    {

        
        /// <summary>
        /// AES key passed to Cryptography.AESDecrypt in btnDecypt_Click.
        /// </summary>
        private const string CapitalKey = "YOUR_CAPITAL_KEY";
        /// <summary>
        /// Format template for the download address; {0} is replaced with the package name typed in
        /// txtCompressPac.
        /// </summary>
        private const string MockSettlementDataUrl = "https://settlement.example/mobile/info/qht/test/{0}.tar.gz";
        /// <summary>
        /// Both fields stay null until btnConfirm_Click gets past its checks;
        /// btnAccountAnalyze_Click refuses to run while either is null, and a later confirm
        /// replaces them.
        /// </summary>
        IAccountAnalyze settleHandler;
        BrokerAccount _account;
        
        public AccountAnalyzeBackControl()
        {
            InitializeComponent();
            
        }

        /// <summary>
        /// Every validation or download failure writes to txtWarning and returns before the fields
        /// are assigned, so a failed attempt leaves any earlier handler and account in place.
        /// </summary>
        private async void btnConfirm_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                txtWarning.Text = "";
                string beginDate = txtBeginDate.Text;
                string enDate = txtEndDate.Text;
                string packName = txtCompressPac.Text;
                string dirName = txtDiretory.Text;
                string account = txtAccount.Text;
                if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(beginDate) ||
                    string.IsNullOrEmpty(enDate) || string.IsNullOrEmpty(packName) ||
                    string.IsNullOrEmpty(dirName))
                {
                    txtWarning.Text = "内容不能为空";
                    return;
                }

                DateTime dtBegin;
                // Both dates must be exactly eight digits in yyyyMMdd form; separators or other
                // layouts fail TryParseExact.
                if (!DateTime.TryParseExact(beginDate, "yyyyMMdd", CultureInfo.CurrentCulture, DateTimeStyles.None, out dtBegin))
                {
                    txtWarning.Text = "开始日期格式错误";
                    return;
                }

                DateTime dtEnd;
                if (!DateTime.TryParseExact(enDate, "yyyyMMdd", CultureInfo.CurrentCulture, DateTimeStyles.None, out dtEnd))
                {
                    txtWarning.Text = "截止日期格式错误";
                    return;
                }
                // A logged-in main trade caller is required because its BrokerAccount is used at
                // the end.
                if (TradeCallerManager.Main == null)
                {
                    txtWarning.Text = "交易未登录或已退出";
                    return;
                }
                var fileUrl = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users", "AccountAnalyze");
                if (!Directory.Exists(fileUrl))
                {
                    Directory.CreateDirectory(fileUrl);
                }
                var filePath = Path.Combine(fileUrl, packName + ".tar.gz");
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                // 下载文件
                var url = string.Format(MockSettlementDataUrl, txtCompressPac.Text);
                byte[] data = await HttpHelper.HttpByteArrayAsync(url, null, "application/x-www-form-urlencoded", 4000);
                // A null result is treated as a failed download, and the full address is shown.
                if (data == null)
                {
                    txtWarning.Text = "结算单数据下载失败，地址：" + url;
                    return;
                }

                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                {
                    fs.Write(data, 0, data.Length);
                }
                if (!File.Exists(filePath))
                {
                    txtWarning.Text = "文件下载失败";
                    return;
                }
                // Decompresses the .gz into the same folder and, when that yields a tar path,
                // unpacks the tar there too; a null result is not reported here, and the directory
                // check below catches it.
                var tarFile = ZipHelper.ExtractGZip(filePath, fileUrl);
                if (tarFile != null)
                {
                    ZipHelper.ExtractTar(tarFile, fileUrl);
                }

                // The archive must unpack into a folder named after the package that contains the
                // settlement directory, e.g. package P and directory D give
                // users/AccountAnalyze/P/D.
                var unzipFileUrl = Path.Combine(fileUrl, packName, dirName);

                if (!Directory.Exists(unzipFileUrl))
                {
                    txtWarning.Text = "文件夹" + dirName + "不存在或解压失败";
                    return;
                }
                txtWarning.Text = "结算单路径：" + unzipFileUrl;

                _account = TradeCallerManager.Main.BrokerAccount;
                // An ID not starting with "test" is replaced by "test" plus the typed account,
                // e.g. typed 123 gives test123. An ID that already starts with "test" is left
                // unchanged, so repeated confirms don't stack prefixes, but a newly typed account
                // is then ignored.
                if (!_account.AccountID.StartsWith("test"))
                    _account.AccountID = "test" + account;
                settleHandler = AccountAnalyzeFactory.MakeAccountAnalyze(_account);
                // MockArg hands the unpacked folder and date range to the handler, which the
                // analyze button later passes into the window in place of one built there.
                settleHandler.MockArg = new DebugArg()
                {
                    SettlementDir = unzipFileUrl,
                    BeginDate = dtBegin,
                    EndDate = dtEnd
                };
            }
            catch (Exception ex)
            {
                // Any exception, including IO and extraction failures, is shown in full in the
                // warning box.
                txtWarning.Text = ex.ToString();
            }
        }

        private async void btnAccountAnalyze_Click(object sender, RoutedEventArgs e)
        {
            if (_account == null || settleHandler == null)
            {
                txtWarning.Text = "先进行解析数据";
                return;
            }

            var currentUid = NewProtocol.CurrentToken.Info.UserID;
            var accountId = _account.AccountID;
            var couter = CompanyCollection.GetCounter(_account);
            // Shows the parts of the account key; a null counter leaves qsid and wtid empty.
            txtParams.Text = "当前userid：" + currentUid + " account:" + accountId + " qsid:" + couter?.OutCompanyID +
                             " wtid:" + couter?.OutCounterID;
            string accountKey = AccountAnalyzeDbManager.Instance.GetAccountKey(accountId, couter?.OutCompanyID, couter?.OutCounterID);
            // Deletes every stored analysis row for this key, so no earlier results remain when
            // the window opens.
            await AccountAnalyzeDbManager.Instance.DeleteAllAsync(accountKey);
            AccountAnalyzeWindow.ShowAccountAnalyzeWindow(_account, settleHandler);
        }

        private void btnDecypt_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Undoes the layers in order: URL-decode, AES-decrypt with CapitalKey,
                // Base64-decode, Snappy-decompress, UTF-8 decode, then URL-decode again. A failure
                // in any layer shows the exception instead.
                var urlDecrept = Cryptography.UrlDecode(_tbEncryptContent.Text);
                var content1 = Cryptography.AESDecrypt(CapitalKey, urlDecrept, "0000000000000000", false);
                var content2 = Convert.FromBase64String(content1);
                var content3 = Hevo.Core.Globals.PublicSnappyDecompressor.Decompress(content2, 0, content2.Length);
                var content4 = Encoding.UTF8.GetString(content3);
                var content5 = Cryptography.UrlDecode(content4);

                _tbDecryptContent.Text = content5;
            }
            catch (Exception exception)
            {
                _tbDecryptContent.Text = exception.ToString();
            }
            
        }

        private void btnDbDecypt_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var content = _tbDbEncryptContent.Text;
                // A single AES step on the raw text, with no URL decoding, Base64 or decompression
                // around it.
                var content1 = Cryptography.AESDecrypt("YOUR_DB_KEY_HERE", content, "0000000000000000", true);

                _tbDbDecryptContent.Text = content1;
            }
            catch (Exception exception)
            {
                _tbDbDecryptContent.Text = exception.ToString();
            }
        }

        private async void btnSensitiveEncypt_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Encryption is delegated to AccountSdkHelper; either the result or the exception
                // text is shown.
                var result = await AccountSdkHelper.EncryptParameter(_tbSensitiveContent.Text);
                this._tbSensitiveEncryptContent.Text = result;
            }
            catch (Exception exception)
            {
                _tbSensitiveEncryptContent.Text = exception.ToString();
            }
        }

        #region IDispose

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated Dispose calls do nothing; the handler is released only
            // when it implements IDisposable.
            if (!disposedValue)
            {
                if (disposing)
                {
                    (settleHandler as IDisposable)?.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
