/*
 * Hosts the service in a hidden window. The constructor hides the window, starts the shared
 * EdgeService and logs the start. When the Windows session ends, it finalises the Edge API.
 */
using Microsoft.Win32;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using EgMaint;

namespace EgMReset
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public Boolean IsInitEndFlag = false;
        EdgeService EGS = EdgeService.GetInstance();

        public MainWindow()
        {
            // Runs before InitializeComponent; the window is kept out of the taskbar, minimised
            // and hidden, and any exception here is ignored.
            ChangeUI();
            InitializeComponent();
            // The return value is not checked, so the window stays open even when Startup fails.
            EGS.Startup(this);
            EGS.PrintLog("OPE", "保守コンテナ(復旧機能)は動作を開始しました。");

            // Window初期化後にイベントハンドラを設定しないと初期化前にイベントが発生して
            // 落ちる可能性があります
            SystemEvents.SessionEnding += SystemEvents_SessionEnding;
        }

        /// <summary>
        /// UI変更
        /// </summary>
        void ChangeUI()
        {
            try
            {
                this.ShowInTaskbar = false;                     // タスクバーに表示しない
                this.WindowState = System.Windows.WindowState.Minimized;
                this.Hide();
                return;
            }
            catch
            {
            }
        }


        /// <summary>
        /// 各メンバーの終了処理
        /// </summary>
        void FinalizeMember()
        {
            try
            {
                EGS.PrintLog("DBG", $"ファイル名:{CommonFunc.GetFileName()},Line:{CommonFunc.GetLine()},FinalizeMember開始");
                EGS.EdgeFinalize();
                EGS.PrintLog("DBG", $"ファイル名:{CommonFunc.GetFileName()},Line:{CommonFunc.GetLine()},FinalizeMember終了");

            }
            catch (Exception eAll)
            {
                // CDefine here resolves to EgMReset.CDefine, because types in the enclosing
                // namespace take precedence over those brought in by the EgMaint using directive.
                EGS.SetErrorID(CDefine.ERR_TRY_CATCH);
                EGS.PrintLog("ERR", $"ファイル名:{CommonFunc.GetFileName()},Line:{CommonFunc.GetLine()},Try-catch,関数名:{MethodBase.GetCurrentMethod().Name},メッセージ内容:{eAll.Message}");
            }
        }

        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            // イベントを受信するようにするには、少なくとも1つのメッセージ
            // ウィンドウを作成しておく必要があります。コントロールはウィンドウの代わりには使用できません。

            FinalizeMember();
        }
    }
}
