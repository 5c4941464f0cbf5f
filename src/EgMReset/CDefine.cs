/*
 * Result codes, init-state values and the reset message number shared by EdgeService, Reset,
 * MainWindow and the live timer.
 */
namespace EgMReset
{
    // 定数宣言
    static public class CDefine
    {

        public const uint SUCCESS = 0;

        // プロセス起動に失敗しました
        public const uint ERR_NOT_START_PROCESS = 9;

        // 存在しないパスです
        public const uint ERR_NOT_EXIST_PATH = 33;

        // 想定外のエラー
        public const uint ERR_FATAL_ERROR = 0xFFFFFFFF;
        public const uint ERR_TRY_CATCH = 0x00010000;


        /*初期化ステータスコード*/
        public const int INIT_STS_IDLE = 0; // 初期値
        public const int INIT_STS_INIT = 1; // 初期処理
        public const int INIT_STS_INITRUN = 2; // 初期処理中に開始要求あり
        public const int INIT_STS_INITEND = 3; // 初期処理完了


        /// <summary>
        /// MsgHandler compares each incoming message number with this value.
        /// </summary>
        public const int EM_MAINTE_RESET = 12601;	    // フルリセット指令
    }
}
