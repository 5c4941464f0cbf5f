/*
 * Error and init-state codes for the EgMaint namespace, separate from EgMReset.CDefine. The same
 * number can differ in meaning: 33 here is ERR_RETAIN_NOTTARGETTAG, while in EgMReset it is
 * ERR_NOT_EXIST_PATH, so a code must be read with the class that set it.
 */
namespace EgMaint
{
    // 定数宣言
    static public class CDefine
    {

        public const uint SUCCESS = 0;

        // プロセス起動に失敗しました
        public const uint ERR_NOT_START_PROCESS = 9;

        // 初期値を取得できません
        public const uint ERR_GATHER_NOTTARGETFILE = 17;
        // ファイル読込に失敗しました
        public const uint ERR_GATHER_FATAL_TARGETFILE = 18;
        // 参照するファイルが見つかりませんでした
        public const uint ERR_GATHER_EXIST_TARGETFILE = 19;

        // 自身のタグ名ではありません
        public const uint ERR_DLG_NOTTARGETTAG = 25;

        // 自身のタグ名（Infomation）ではありません
        public const uint ERR_RETAIN_NOTTARGETTAG = 33;
        // 自身のタグ名（Target）ではありません
        public const uint ERR_RETAIN_NOTTARGETTAG2 = 34;
        // リストの読込に失敗しました
        public const uint ERR_RETAIN_READLIST = 35;
        // Infomationタグの値を書込できませんでした
        public const uint ERR_RETAIN_WRITETAG = 36;

        // 想定外のエラー
        public const uint ERR_FATAL_ERROR = 0xFFFFFFFF;
        public const uint ERR_TRY_CATCH = 0x00010000;


        /*初期化ステータスコード*/
        public const int INIT_STS_IDLE = 0; // 初期値
        /// <summary>
        /// Same init-state values as in EgMReset.CDefine, kept as int constants.
        /// </summary>
        public const int INIT_STS_INIT = 1; // 初期処理
        public const int INIT_STS_INITRUN = 2; // 初期処理中に開始要求あり
        public const int INIT_STS_INITEND = 3; // 初期処理完了
    }
}
